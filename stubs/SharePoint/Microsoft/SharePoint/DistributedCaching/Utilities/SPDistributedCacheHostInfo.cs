// Stand-in for SharePoint Server 2013: one cache host of the Distributed Cache cluster.
namespace Microsoft.SharePoint.DistributedCaching.Utilities
{
    public sealed class SPDistributedCacheHostInfo
    {
        internal SPDistributedCacheHostInfo(string hostName, int cachePort, SPDistributedCacheHostStatus status)
        {
            this.HostName = hostName;
            this.CachePort = cachePort;
            this.CacheHostStatus = status;
        }

        public string HostName { get; private set; }

        public int CachePort { get; private set; }

        public SPDistributedCacheHostStatus CacheHostStatus { get; private set; }
    }
}
