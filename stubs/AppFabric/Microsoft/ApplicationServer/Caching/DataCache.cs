// Stand-in for the AppFabric 1.1 cache client (Microsoft.ApplicationServer.Caching): a named cache.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Microsoft.ApplicationServer.Caching
{
    /// <summary>
    /// A named cache. Items live in this process, shared by every factory that opens the same name, as the
    /// cache cluster shares them between its clients. Values are stored serialized, as the cluster stores them,
    /// so a caller that changes an object after Put does not change the cached copy.
    /// </summary>
    public class DataCache
    {
        private readonly Dictionary<string, Entry> items = new Dictionary<string, Entry>(StringComparer.Ordinal);
        private long lastVersion;

        internal DataCache()
        {
        }

        /// <summary>Gets the value stored under key, or null when the key is absent or its item has expired.</summary>
        public object Get(string key)
        {
            CheckKey(key);
            lock (this.items)
            {
                Entry entry = this.Find(key);
                return entry == null ? null : Deserialize(entry.Data);
            }
        }

        /// <summary>Stores value under key for timeout, replacing any earlier item, and returns the new version.</summary>
        public DataCacheItemVersion Put(string key, object value, TimeSpan timeout)
        {
            CheckKey(key);
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            if (timeout <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("timeout");
            }
            byte[] data = Serialize(value);
            lock (this.items)
            {
                Entry entry = new Entry();
                entry.Data = data;
                entry.Expires = DateTime.UtcNow + timeout;
                entry.Version = new DataCacheItemVersion(++this.lastVersion);
                this.items[key] = entry;
                return entry.Version;
            }
        }

        /// <summary>Removes the item under key; false when there was none (or it had expired).</summary>
        public bool Remove(string key)
        {
            CheckKey(key);
            lock (this.items)
            {
                Entry entry = this.Find(key);
                return entry != null && this.items.Remove(key);
            }
        }

        private Entry Find(string key)
        {
            Entry entry;
            if (!this.items.TryGetValue(key, out entry))
            {
                return null;
            }
            if (entry.Expires <= DateTime.UtcNow)
            {
                this.items.Remove(key);
                return null;
            }
            return entry;
        }

        private static void CheckKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }
        }

        private static byte[] Serialize(object value)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    new NetDataContractSerializer().Serialize(stream, value);
                    return stream.ToArray();
                }
            }
            catch (Exception e)
            {
                throw new DataCacheException("The value cannot be serialized: " + e.Message, DataCacheErrorCode.SerializationException, e);
            }
        }

        private static object Deserialize(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                return new NetDataContractSerializer().Deserialize(stream);
            }
        }

        private sealed class Entry
        {
            public byte[] Data;
            public DateTime Expires;
            public DataCacheItemVersion Version;
        }
    }
}
