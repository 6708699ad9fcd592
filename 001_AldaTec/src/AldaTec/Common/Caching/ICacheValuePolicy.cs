using System;

namespace AldaTec.Common.Caching
{
	/// <summary>
	/// A policy attached to a cached value that decides how long the value stays valid (for example an
	/// absolute expiration or a file dependency). Created through <see cref="CacheFactory"/>; a cache
	/// entry disposes its policies when it is removed.
	/// </summary>
	public interface ICacheValuePolicy : IDisposable {
	}
}
