// Stand-in for the AppFabric 1.1 cache client (Microsoft.ApplicationServer.Caching): local cache and notification settings.
using System;

namespace Microsoft.ApplicationServer.Caching
{
    /// <summary>The client-side cache settings; the default leaves the local cache off.</summary>
    public class DataCacheLocalCacheProperties
    {
        public DataCacheLocalCacheProperties()
        {
        }
    }

    /// <summary>The notification queue length and poll interval of a cache client.</summary>
    public class DataCacheNotificationProperties
    {
        public DataCacheNotificationProperties(long maxQueueLength, TimeSpan pollInterval)
        {
        }
    }
}
