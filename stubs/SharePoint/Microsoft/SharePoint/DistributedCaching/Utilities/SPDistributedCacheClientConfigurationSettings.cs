// Stand-in for SharePoint Server 2013: the client settings of one cache of the Distributed Cache (SharePoint's defaults).
using System;

namespace Microsoft.SharePoint.DistributedCaching.Utilities
{
    public sealed class SPDistributedCacheClientConfigurationSettings
    {
        /// <summary>
        /// These values are fixed here; in SharePoint they are read from the farm's stored settings
        /// for each cache and can be changed.
        /// </summary>
        internal SPDistributedCacheClientConfigurationSettings()
        {
            this.ChannelOpenTimeOut = TimeSpan.FromMilliseconds(20);
            this.RequestTimeout = TimeSpan.FromMilliseconds(20);
            this.MaxConnectionsToServer = 2;
            this.ChannelInitializationTimeout = TimeSpan.FromMilliseconds(60000);
            this.ConnectionBufferSize = 131072;
            this.MaxBufferPoolSize = 268435456;
            this.MaxBufferSize = 8388608;
            this.MaxOutputDelay = TimeSpan.FromMilliseconds(2);
            this.ReceiveTimeout = TimeSpan.FromMilliseconds(60000);
        }

        public TimeSpan ChannelOpenTimeOut { get; private set; }

        public TimeSpan RequestTimeout { get; private set; }

        public int MaxConnectionsToServer { get; private set; }

        public TimeSpan ChannelInitializationTimeout { get; private set; }

        public int ConnectionBufferSize { get; private set; }

        public long MaxBufferPoolSize { get; private set; }

        public int MaxBufferSize { get; private set; }

        public TimeSpan MaxOutputDelay { get; private set; }

        public TimeSpan ReceiveTimeout { get; private set; }
    }
}
