// Stand-in for the AppFabric 1.1 cache client (Microsoft.ApplicationServer.Caching): opens named caches.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.ApplicationServer.Caching
{
    /// <summary>
    /// Opens the named caches of the cluster its configuration names. The cluster is this process: every
    /// factory that opens a name gets the same cache, holding the same items.
    /// </summary>
    public class DataCacheFactory
    {
        private static readonly Dictionary<string, DataCache> Caches = new Dictionary<string, DataCache>(StringComparer.OrdinalIgnoreCase);

        public DataCacheFactory(DataCacheFactoryConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }
            if (configuration.Servers == null || !configuration.Servers.Any())
            {
                throw new DataCacheException("No cache host is configured.", DataCacheErrorCode.ServerNull);
            }
        }

        /// <summary>Opens the cache of the given name.</summary>
        public DataCache GetCache(string cacheName)
        {
            if (string.IsNullOrEmpty(cacheName))
            {
                throw new DataCacheException("A cache name is required.", DataCacheErrorCode.NamedCacheDoesNotExist);
            }
            lock (Caches)
            {
                DataCache cache;
                if (!Caches.TryGetValue(cacheName, out cache))
                {
                    cache = new DataCache();
                    Caches.Add(cacheName, cache);
                }
                return cache;
            }
        }
    }
}
