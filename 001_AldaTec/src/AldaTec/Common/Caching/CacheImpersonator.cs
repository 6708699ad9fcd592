using System;
using System.Security.Principal;
using AldaTec.Security;

namespace AldaTec.Common.Caching
{
    /// <summary>
    /// This class is used to ensure that no matter which thread is operating on a cache instance, it will always do so with appropriate impersonation on. 
    /// No software that depends on an ICache instance being thread safe should use this class directly, since it will do the appropriate 
    /// caching where needed.  Instead, it exists to allow caching to occur in cases where sharing just the cache without sharing the WindowsIdentity it 
    /// gets populated with is desired (for instance, a configuration cache that manages access to a file in a secure fashion--it should allow many users
    /// to access it).
    /// </summary>
    public class CacheImpersonator : ICache, IDisposable
    {
        private ICache innerCache;
        private Impersonator impersonator;

        /// <summary>
        /// The identity is wrapped once. Each operation below impersonates it for the duration of
        /// the inner call only.
        /// </summary>
        public CacheImpersonator(WindowsIdentity wini, ICache cache)
        {
            impersonator = new Impersonator(wini);
            innerCache = cache;
        }

        public string Name
        {
            get { return innerCache.Name; }
        }

        public void Put(object key, object item)
        {
            // Impersonate is called before the try, so Undo runs only if impersonation actually
            // began. The same pattern is used in every method below.
            impersonator.Impersonate();
            try 
            {
                innerCache.Put(key, item);
            } 
            finally 
            {
                impersonator.Undo();
            }
        }

        public void Put(object key, object item, params ICacheValuePolicy[] policies)
        {
            impersonator.Impersonate();
            try
            {
                innerCache.Put(key, item, policies);
            }
            finally 
            {
                impersonator.Undo();
            }
        }

        public void Put(object key, object item, System.TimeSpan absoluteExpiration)
        {
            impersonator.Impersonate();
            try
            {
                innerCache.Put(key, item, absoluteExpiration);
            }
            finally
            {
                impersonator.Undo();
            }
        }

        public void Clear()
        {
            impersonator.Impersonate();
            try 
            {
                innerCache.Clear();
            } 
            finally 
            {
                impersonator.Undo();
            }
        }

        public bool Contains(object key)
        {
            impersonator.Impersonate();
            try 
            {
                return innerCache.Contains(key);
            } 
            finally 
            {
                impersonator.Undo();
            }
        }

        public int Count
        {
            // Count, Name and SupportsPersistence read the inner cache without impersonation.
            get { return innerCache.Count; }
        }

        public object Get(object key)
        {
            impersonator.Impersonate();
            try 
            {
                return innerCache.Get(key);
            } 
            finally 
            {
                impersonator.Undo();
            }
        }

        public object this[object key]
        {
            // The indexer routes through Get and Put, so it gets the same impersonation. The
            // setter uses the two-argument Put with no policies.
            get { return Get(key); }
            set { Put(key, value); }
        }

        public void Remove(object key)
        {
            impersonator.Impersonate();
            try 
            {
                innerCache.Remove(key);
            } 
            finally 
            {
                impersonator.Undo();
            }
        }

        public bool SupportsPersistence
        {
            get { return innerCache.SupportsPersistence; }
        }

        public void Persist()
        {
            impersonator.Impersonate();
            try
            {
                innerCache.Persist();
            }
            finally
            {
                impersonator.Undo();
            }
        }

        public void Dispose()
        {
            // Disposing this wrapper disposes the wrapped cache as well.
            innerCache.Dispose();
        }
    }
}
