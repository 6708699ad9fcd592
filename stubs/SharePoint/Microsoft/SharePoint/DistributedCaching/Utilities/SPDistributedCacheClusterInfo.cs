// Stand-in for SharePoint Server 2013: a Distributed Cache cluster and its hosts.
namespace Microsoft.SharePoint.DistributedCaching.Utilities
{
    public sealed class SPDistributedCacheClusterInfo
    {
        internal SPDistributedCacheClusterInfo(string name, SPDistributedCacheHostInfoCollection hosts)
        {
            this.Name = name;
            this.CacheHostsInfoCollection = hosts;
        }

        public string Name { get; private set; }

        public SPDistributedCacheHostInfoCollection CacheHostsInfoCollection { get; private set; }
    }
}
