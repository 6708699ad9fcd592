// Stand-in for SharePoint Server 2013: names of the Distributed Cache cluster configuration.
namespace Microsoft.SharePoint.DistributedCaching.Utilities
{
    public static class SPDistributedCacheClusterConfigHelper
    {
        /// <summary>The name of the farm's cache cluster.</summary>
        public const string SPDistributedCacheClusterName = "SPDistributedCacheCluster";
    }
}
