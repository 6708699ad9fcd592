// Stand-in for SharePoint Server 2013: the state of a cache host.
namespace Microsoft.SharePoint.DistributedCaching.Utilities
{
    public enum SPDistributedCacheHostStatus
    {
        Up = 1,
        Down = 2
    }
}
