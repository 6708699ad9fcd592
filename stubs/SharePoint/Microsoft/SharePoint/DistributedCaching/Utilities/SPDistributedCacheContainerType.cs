// Stand-in for SharePoint Server 2013: the caches SharePoint keeps in the Distributed Cache.
namespace Microsoft.SharePoint.DistributedCaching.Utilities
{
    public enum SPDistributedCacheContainerType
    {
        DistributedDefaultCache = 0
    }
}
