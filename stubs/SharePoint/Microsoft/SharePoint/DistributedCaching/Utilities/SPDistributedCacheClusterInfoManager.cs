// Stand-in for SharePoint Server 2013: reads the farm's Distributed Cache cluster and client settings.
using System;
using System.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.DistributedCaching.Utilities
{
    /// <summary>
    /// The farm's Distributed Cache cluster: every server of the farm is a cache host. The stand-in's cache
    /// (the AppFabric client stand-in) lives in the process of its caller, so a host of the farm is always up.
    /// </summary>
    public sealed class SPDistributedCacheClusterInfoManager
    {
        /// <summary>The default port of a cache host.</summary>
        private const int CachePort = 22233;

        private SPDistributedCacheClusterInfoManager()
        {
        }

        /// <summary>The manager of the local farm; null when this server is joined to no farm.</summary>
        public static SPDistributedCacheClusterInfoManager Local
        {
            get { return SPFarm.Local == null ? null : new SPDistributedCacheClusterInfoManager(); }
        }

        public SPDistributedCacheClusterInfo GetSPDistributedCacheClusterInfo(string clusterName)
        {
            if (!string.Equals(clusterName, SPDistributedCacheClusterConfigHelper.SPDistributedCacheClusterName, StringComparison.OrdinalIgnoreCase))
            {
                throw new SPException("The cache cluster '" + clusterName + "' does not exist in the farm.");
            }

            SPDistributedCacheHostInfoCollection hosts = new SPDistributedCacheHostInfoCollection(
                SPFarm.Local.Servers.Cast<SPServer>().Select(server => new SPDistributedCacheHostInfo(server.Name, CachePort, SPDistributedCacheHostStatus.Up)));
            return new SPDistributedCacheClusterInfo(clusterName, hosts);
        }

        public SPDistributedCacheClientConfigurationSettings GetSPDistributedCacheClientConfigurationSettings(SPDistributedCacheContainerType containerType)
        {
            return new SPDistributedCacheClientConfigurationSettings();
        }
    }
}
