using System.Security.Principal;

namespace AldaTec.Common.Caching
{
	/// <summary>
	/// Describes the common capacities of a disk cache.
	/// </summary>
	public interface IDiskCache : IScavengedCache {
		/// <summary>
		/// Gets or sets the maximum amount of disk space this cache should use.
		/// </summary>
		long MaxDiskSpaceUsed { get; set; }
		/// <summary>
		/// Gets or sets the scavenging disk space limit indicating when the <see cref="ScavengeImmediatelyItemCount"/>
		/// threshold is reached.
		/// </summary>
		long ScavengeImmediatelyDiskSpaceUsed { get; set; }
		/// <summary>
		/// Gets the current amount of disk space used.
		/// </summary>
		long DiskSpaceUsed { 
			// Read-only and measured by the cache, to be compared with MaxDiskSpaceUsed and
			// ScavengeImmediatelyDiskSpaceUsed.
			get;
		}
		/// <summary>
		/// Gets or sets the deletion join max time.
		/// </summary>
		/// <remarks>
		/// Time given to cache deletion operations to terminate once the <see cref="IScavengedCache.Dispose"/> method as
		/// been called.
		/// </remarks>
		int DeletionJoinMaxTime {
			// The unit is not stated in the type; treat it as a maximum wait used when the cache
			// is disposed.
			get;
			set;
		}
	}
}
