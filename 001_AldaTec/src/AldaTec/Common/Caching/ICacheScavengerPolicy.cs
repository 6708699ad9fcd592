using System.Security.Principal;

namespace AldaTec.Common.Caching
{
	/// <summary>
	/// Interface for cache scavenging policies
	/// </summary>
	public interface ICacheScavengerPolicy {
		/// <summary>
		/// When <c>true</c>, this policy will always scavenge invalid cache entries.
		/// </summary>
		bool AlwaysScavengeInvalidEntries { get; set; }
	}
}
