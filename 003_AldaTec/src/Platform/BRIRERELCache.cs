using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Microsoft.ApplicationServer.Caching;
using System.Threading;
using Microsoft.SharePoint.DistributedCaching.Utilities;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using System.Security.Principal;
using Microsoft.SharePoint.Utilities;
using AldaTec.Diagnostics;

namespace AldaTec.Platform
{
    /// <summary>
    /// This class implements a static utility class to manage caching for BRIREREL projects. The usage is intended:
    /// </summary>
    /// <example>
    /// // Default cache system for the farm:
    /// BRIRERELCache.DistributedDefaultCache.Get("CacheKeyName");
    /// BRIRERELCache.DistributedDefaultCache.Put("CacheKeyName", value);
    /// </example>
    public static class BRIRERELCache
    {
        /// <summary>
        /// Logger shared by all cache operations; only Debug and Warn are written here, so failures
        /// that are swallowed leave a trace only at those levels.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger();

        /// <summary>
        /// Guards both the lazy cache creation and the online flag, so the flag check and the cache
        /// open never run concurrently.
        /// </summary>
        private static readonly object _lockGetDistributedDefaultCache = new object();

        // default distributed cache
        private static DataCache _distributedDefaultCache = null;
        /// <summary>
        /// Starts false so the first read of IsDistributedDefaultCacheOnline always performs a real
        /// check.
        /// </summary>
        private static bool _distributedDefaultCache_isOnline = false;
        /// <summary>
        /// MinValue makes the first 15-minute window already expired, forcing an immediate check.
        /// </summary>
        private static DateTime _distributedDefaultCache_lastTest = DateTime.MinValue;

        public static DataCache DistributedDefaultCache
        {
            get
            {
                lock (_lockGetDistributedDefaultCache)
                {
                    // InitializeDefaultCache returns null when opening fails, so a failed open is
                    // retried on every later access rather than cached.
                    if (_distributedDefaultCache == null)
                    {
                        _distributedDefaultCache = InitializeDefaultCache();
                    }

                    return _distributedDefaultCache;
                }
            }
        }

        /// <summary>
        /// Flag that indicates if the distributed cache is online.
        /// </summary>
        /// <remarks>
        /// The first call to this method performs a check user the user token that is needed to access to the
        /// distributed cache and leaves the flag for 15 minutes before rechecking.
        /// </remarks>
        public static bool IsDistributedDefaultCacheOnline
        {
            get
            {
                // Only a false flag is rechecked, at most once per 15 minutes; once true it stays
                // true for the process lifetime even if the cache later goes down. The read
                // happens outside the lock, so two callers may both enter and check twice.
                if (_distributedDefaultCache_isOnline == false && DateTime.Now > _distributedDefaultCache_lastTest.AddMinutes(15))
                {
                    lock (_lockGetDistributedDefaultCache)
                    {
                        // Going through DistributedDefaultCache reuses an already open cache or
                        // attempts to open one now.
                        _distributedDefaultCache_isOnline = (DistributedDefaultCache != null);
                        _distributedDefaultCache_lastTest = DateTime.Now;
                    }
                }

                return _distributedDefaultCache_isOnline;
            }
        }



        /// <summary>
        /// Single-attempt read; the caller owns the retry loop and passes retryCount by ref so it
        /// can stop after its own limit.
        /// </summary>
        public static object Get(string key, ref int retryCount)
        {
            var cache = DistributedDefaultCache;
            if (cache == null)
                return null;
            return Get(cache, key, ref retryCount);
        }

        /// <summary>
        /// Null is ambiguous: it can mean a missing key, a stored null, or a transient failure.
        /// Only retryCount tells the cases apart.
        /// </summary>
        public static object Get(DataCache cache, string key, ref int retryCount)
        {
            try
            {
                var retObject = cache.Get(key);

                // A successful read resets the caller's counter to 0, so retries count only
                // consecutive failures.
                retryCount = 0;
                return retObject;
            }
            catch (DataCacheException ex)
            {
                // ref: http://www.microsoft.com/download/en/details.aspx?id=30196
                switch (ex.ErrorCode)
                {
                    // Error codes 5 and 6 are treated as a miss: null is returned without touching
                    // retryCount.
                    case 5:
                    case 6:
                        return null;
                    // Transient errors increment retryCount and return null without sleeping; any
                    // delay between attempts is up to the caller.
                    case DataCacheErrorCode.RetryLater:
                    case DataCacheErrorCode.Timeout:
                        retryCount++;
                        return null;

                    // Every other cache error is wrapped, so callers catch BRIRERELCacheException
                    // rather than DataCacheException.
                    default:
                        throw (new BRIRERELCacheException(ex.Message, ex));
                }
            }
        }

        public static DataCacheItemVersion Put(string key, object value, TimeSpan timeout, int maxRetries = 5)
        {
            var cache = DistributedDefaultCache;
            if (cache == null)
                throw (new BRIRERELCacheException("The distributed default cache could not be opened."));
            return Put(cache, key, value, timeout, maxRetries);
        }

        /// <summary>
        /// Overwrites any existing value under key. With the default maxRetries of 5, there are up
        /// to 6 attempts and about 2.5 s of sleep before the transient error is rethrown as
        /// BRIRERELCacheException.
        /// </summary>
        public static DataCacheItemVersion Put(DataCache cache, string key, object value, TimeSpan timeout, int maxRetries = 5)
        {
            var retry = 0;
            DataCacheItemVersion itemVersion;

            while (true)
            {
                try
                {
                    itemVersion = cache.Put(key, value, timeout);
                    break;
                }
                catch (DataCacheException ex)
                {
                    // ref: http://www.microsoft.com/download/en/details.aspx?id=30196
                    if ((retry < maxRetries) && (ex.ErrorCode == DataCacheErrorCode.Timeout || ex.ErrorCode == DataCacheErrorCode.RetryLater))
                    {
                        _log.Debug("Timeout adding item to the distributed cache", ex);

                        retry++;
                        // Blocks the calling thread, which on a request thread delays the page by
                        // 500 ms per retry.
                        Thread.Sleep(500);
                    }
                    else
                        throw (new BRIRERELCacheException(ex.Message, ex));
                }
            }

            return itemVersion;
        }


        public static bool Remove(string key)
        {
            var cache = DistributedDefaultCache;
            if (cache == null)
                return false;
            return Remove(cache, key);
        }

        /// <summary>
        /// Returns false both when the key was absent and when a transient or 5/6 error occurred;
        /// the caller cannot tell these apart and no retry is made.
        /// </summary>
        public static bool Remove(DataCache cache, string key)
        {
            try
            {
                return cache.Remove(key);
            }
            catch (DataCacheException ex)
            {
                switch (ex.ErrorCode)
                {
                    case 5:
                    case 6:
                    case DataCacheErrorCode.RetryLater:
                    case DataCacheErrorCode.Timeout:
                        return false;
                    default:
                        throw (new BRIRERELCacheException(ex.Message, ex));
                }
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the factory configuration or GetCache fails, so
        /// callers must handle a null cache. Runs under the process account because reading the
        /// farm cache configuration requires it.
        /// </summary>
        static DataCache InitializeDefaultCache()
        {
            DataCache result = null;
            BRIRERELHelper.RunAsProcessAccount(delegate()
            {
                // Keeps a readable name in the warning if the failure happens before the real name
                // is built.
                string cacheName = "Undefined";
                try
                {
                    // Name format is "<container type>_<farm id>", so each farm gets its own
                    // default cache.
                    cacheName = string.Format(
                        "{0}_{1}",
                        SPDistributedCacheContainerType.DistributedDefaultCache.ToString(),
                        SPFarm.Local.Id);

                    _log.Debug("Opening cache '{0}'", cacheName);

                    // Create DataCacheFactory using custom configuration information
                    DataCacheFactory cacheFactory = new DataCacheFactory(InitializeDataCacheFactory());
                    result = cacheFactory.GetCache(cacheName);
                }
                catch (BRIRERELCacheException spex)
                {
                    string msg = string.Format("Could not open the cache '{0}'", cacheName);
                    _log.Warn(msg, spex);
                }
                catch (DataCacheException dcex)
                {
                    string msg = string.Format("Could not open the cache '{0}'", cacheName);
                    _log.Warn(msg, dcex);
                }
            });
            return result;
        }

        /// <summary>
        /// Duplicates the host enumeration done inside InitializeDataCacheFactory; only hosts with
        /// status Up are returned.
        /// </summary>
        private static List<DataCacheServerEndpoint> GetServersConfiguration()
        {
            var servers = new List<DataCacheServerEndpoint>();

            // Throws a SharePoint exception if the cluster info is unavailable; nothing here
            // catches it.
            SPDistributedCacheClusterInfo currentPublishedCacheClusterInfo = SPDistributedCacheClusterInfoManager.Local.GetSPDistributedCacheClusterInfo(SPDistributedCacheClusterConfigHelper.SPDistributedCacheClusterName);
            SPDistributedCacheHostInfoCollection hostInfoCollection = currentPublishedCacheClusterInfo.CacheHostsInfoCollection;

            // Enumerate servers and connect to all active servers.
            foreach (SPDistributedCacheHostInfo hostInfo in hostInfoCollection)
            {
                if (hostInfo.CacheHostStatus == SPDistributedCacheHostStatus.Up)
                {
                    _log.Debug("Found active cache host [{0}:{1}]", hostInfo.HostName, hostInfo.CachePort);
                    servers.Add(new DataCacheServerEndpoint(hostInfo.HostName, hostInfo.CachePort));
                }
                else
                {
                    _log.Debug("Found inactive cache host [{0}:{1}]", hostInfo.HostName, hostInfo.CachePort);
                }
            }

            return servers;
        }

        private static DataCacheFactoryConfiguration InitializeDataCacheFactory()
        {
            // Fetch cache cluster and client configuration from the SharePoint caching service object model.
            SPDistributedCacheClusterInfoManager clusterInfoManager = SPDistributedCacheClusterInfoManager.Local;
            // Cluster hosts and client timeouts are read from the farm's published configuration
            // so the client matches the servers.
            SPDistributedCacheClusterInfo currentPublishedCacheClusterInfo = clusterInfoManager.GetSPDistributedCacheClusterInfo(SPDistributedCacheClusterConfigHelper.SPDistributedCacheClusterName);
            SPDistributedCacheClientConfigurationSettings clientSettings = clusterInfoManager.GetSPDistributedCacheClientConfigurationSettings(SPDistributedCacheContainerType.DistributedDefaultCache);
            SPDistributedCacheHostInfoCollection hostInfoCollection = currentPublishedCacheClusterInfo.CacheHostsInfoCollection;

            var servers = new List<DataCacheServerEndpoint>();

            // Enumerate servers and connect to active servers.
            foreach (SPDistributedCacheHostInfo hostInfo in hostInfoCollection)
            {
                if (hostInfo.CacheHostStatus == SPDistributedCacheHostStatus.Up)
                {
                    _log.Debug("Found active cache host [{0}:{1}]", hostInfo.HostName, hostInfo.CachePort);
                    servers.Add(new DataCacheServerEndpoint(hostInfo.HostName, hostInfo.CachePort));
                }
                else
                {
                    _log.Debug("Found inactive cache host [{0}:{1}]", hostInfo.HostName, hostInfo.CachePort);
                }
            }

            // With no Up hosts the factory cannot connect, so this fails early;
            // InitializeDefaultCache catches it and returns null.
            if (servers.Count == 0)
            {
                throw new BRIRERELCacheException("InitializeDataCacheFactory - No cache hosts are present or running in the farm.");
            }

            // Configure DataCacheFactory
            DataCacheFactoryConfiguration myConfiguration = new DataCacheFactoryConfiguration();

            // Cache security setting with Security mode and Security level
            myConfiguration.DataCacheServiceAccountType = (SPServer.LocalServerRole == SPServerRole.SingleServerFarm) ?
                DataCacheServiceAccountType.LocalSystem : DataCacheServiceAccountType.NetworkService;

            // Only hosts that were Up at open time are used; hosts that come up later are not
            // added until a new factory is built.
            myConfiguration.Servers = servers;

            // Configure timeout properties.
            myConfiguration.ChannelOpenTimeout = clientSettings.ChannelOpenTimeOut;
            myConfiguration.RequestTimeout = clientSettings.RequestTimeout;
            myConfiguration.MaxConnectionsToServer = clientSettings.MaxConnectionsToServer;

            myConfiguration.TransportProperties.ChannelInitializationTimeout = clientSettings.ChannelInitializationTimeout;
            myConfiguration.TransportProperties.ConnectionBufferSize = clientSettings.ConnectionBufferSize;
            myConfiguration.TransportProperties.MaxBufferPoolSize = clientSettings.MaxBufferPoolSize;
            myConfiguration.TransportProperties.MaxBufferSize = clientSettings.MaxBufferSize;
            myConfiguration.TransportProperties.MaxOutputDelay = clientSettings.MaxOutputDelay;
            myConfiguration.TransportProperties.ReceiveTimeout = clientSettings.ReceiveTimeout;

            // Transport mode with EncryptAndSign protection is used for the cache cluster
            // connection.
            myConfiguration.SecurityProperties =
                new DataCacheSecurity(
                    DataCacheSecurityMode.Transport,
                    DataCacheProtectionLevel.EncryptAndSign);

            // Use local cache for better performance.
            myConfiguration.LocalCacheProperties = new DataCacheLocalCacheProperties();

            // enable notification for server
            // Make sure that callback region/cache name
            // are not already used elsewhere as notification
            // settings are read when DataCacheFactory is created
            // user application could optionally use the user specified notification callback
            // to monitor failures or notifications
            myConfiguration.NotificationProperties = new DataCacheNotificationProperties(
                10000, // max queue length for receiving notifications at client side
                TimeSpan.FromSeconds(5)); // poll interval for client to receive notifications from cache cluster.

            // Settings are read when DataCacheFactory is constructed, so later changes to this
            // object do not affect an existing factory.
            return myConfiguration;
        }
    }

    /// <summary>
    /// The exception that is thrown when an error occurs with cache operations in the SharePoint Platform.
    /// </summary>
    public class BRIRERELCacheException : BRIRERELPlatformException
    {
        public BRIRERELCacheException()
        {
        }

        public BRIRERELCacheException(String message) : base(message)
        {
        }

        public BRIRERELCacheException(String message, Exception inner) : base(message, inner)
        {
        }
    }
}
