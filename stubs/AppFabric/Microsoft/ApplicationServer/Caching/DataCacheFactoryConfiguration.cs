// Stand-in for the AppFabric 1.1 cache client (Microsoft.ApplicationServer.Caching): the client settings.
using System;
using System.Collections.Generic;

namespace Microsoft.ApplicationServer.Caching
{
    /// <summary>The settings a <see cref="DataCacheFactory"/> is created with.</summary>
    public class DataCacheFactoryConfiguration
    {
        public DataCacheFactoryConfiguration()
        {
            this.ChannelOpenTimeout = TimeSpan.FromSeconds(20);
            this.RequestTimeout = TimeSpan.FromSeconds(15);
            this.MaxConnectionsToServer = 1;
            this.TransportProperties = new DataCacheTransportProperties();
        }

        public DataCacheServiceAccountType DataCacheServiceAccountType { get; set; }

        public IEnumerable<DataCacheServerEndpoint> Servers { get; set; }

        public TimeSpan ChannelOpenTimeout { get; set; }

        public TimeSpan RequestTimeout { get; set; }

        public int MaxConnectionsToServer { get; set; }

        public DataCacheTransportProperties TransportProperties { get; set; }

        public DataCacheSecurity SecurityProperties { get; set; }

        public DataCacheLocalCacheProperties LocalCacheProperties { get; set; }

        public DataCacheNotificationProperties NotificationProperties { get; set; }
    }
}
