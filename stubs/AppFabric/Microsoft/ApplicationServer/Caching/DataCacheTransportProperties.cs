// Stand-in for the AppFabric 1.1 cache client (Microsoft.ApplicationServer.Caching): transport settings.
using System;

namespace Microsoft.ApplicationServer.Caching
{
    /// <summary>The channel settings of a cache client.</summary>
    public class DataCacheTransportProperties
    {
        public TimeSpan ChannelInitializationTimeout { get; set; }

        public int ConnectionBufferSize { get; set; }

        public long MaxBufferPoolSize { get; set; }

        public int MaxBufferSize { get; set; }

        public TimeSpan MaxOutputDelay { get; set; }

        public TimeSpan ReceiveTimeout { get; set; }
    }
}
