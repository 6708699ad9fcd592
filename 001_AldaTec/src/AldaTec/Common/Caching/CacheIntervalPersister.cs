using System;
using System.Threading;

namespace AldaTec.Common.Caching
{

    /// <summary>
    /// This class performs interval based persistance of an ICache.
    /// </summary>
    public class CacheIntervalPersister : ICache, IDisposable
    {
        /// <summary>
        /// Wraps another cache and persists it on a timer. Every cache operation is forwarded to
        /// the inner cache unchanged.
        /// </summary>
        ICache innerCache;
        Timer tmr;
        /// <summary>
        /// The callback delegate is created once and reused each time a new timer is started.
        /// </summary>
        TimerCallback tcb;
        /// <summary>
        /// A System.Threading.Timer callback can fire on a pool thread while the previous one is
        /// still running. This flag makes the later callback return instead of persisting
        /// concurrently.
        /// </summary>
        bool isPersisting;
        		
        /// <summary>
        /// This method persists the cache whenever the persistence timer expires.
        /// </summary>
        /// <param name="stateInfo">Unused.</param>
        protected void PersistOnTimer(object stateInfo)
        {
            // The lock covers only the check and set of the flag. Persist itself runs outside the
            // lock, so a slow persist does not hold it.
            lock(this)
            {
                // Skip if a persist is already running.
                if (isPersisting)
                    return;

                isPersisting = true;
            }

            try
            {
                Persist();
            }
            catch (Exception)
            {
                // A failed persist is tried again on the next tick.
            }
            finally
            {
                lock(this)
                {
                    isPersisting = false;
                }
            }
        }

        /// <summary>
        /// The interval at which the timer should expire.
        /// </summary>
        protected TimeSpan persistanceInterval = TimeSpan.FromMilliseconds(-1); // Sentinel value that indicates persistance ist turned off.

        /// <summary>
        /// Constructs a new interval persister, which will perform periodic persistance on the cache 
        /// passed in at each <see cref="PersistanceInterval"/>. By default the persistance interval is not started, but will happen as soon as the PersistanceInterval is set.
        /// </summary>
        /// <param name="myCache">The cache to persist.</param>
        public CacheIntervalPersister(ICache myCache)
        {
            innerCache = myCache;
            tcb = new TimerCallback(PersistOnTimer);
        }

        /// <summary>
        /// Returns the <see cref="ICache"/> instance inside this instance.
        /// </summary>
        public ICache InnerCache
        {
            get
            {
                return innerCache;
            }
        }

        /// <summary>
        /// The interval at which the cache is persisted. A non-positive value turns persistance off.
        /// </summary>
        public TimeSpan PersistanceInterval
        {
            get
            {
                return this.persistanceInterval;
            }

            set
            {
                // The value is stored even when it is zero or negative; the getter then reports
                // the off state as set.
                this.persistanceInterval = value;

                if (tmr == null)
                {
                    // if the interval is positive, start the timer
                    if (value.Ticks > 0)
                    {
                        // The first due time equals the period, so the first persist happens one
                        // interval after the value is set, not immediately.
                        tmr = new Timer(tcb, null, persistanceInterval, persistanceInterval);
                    }
                }
                else
                {
                    // if the interval is positive, change the timer's period
                    if (value.Ticks > 0)
                    {
                        // Change resets both due time and period, so the next persist is a full
                        // new interval from now.
                        tmr.Change(persistanceInterval, persistanceInterval);
                    }
                    else // else, this turns the timer off.
                    {
                        if (tmr != null)
                        {
                            // The field is cleared before disposing, so a later positive interval
                            // creates a fresh timer.
                            Timer t = tmr;
                            tmr = null;
                            // turn it off by disposing it.
                            try
                            {
                                t.Dispose();
                            } 
                            catch (ObjectDisposedException e)
                            {
                                // already closed apparently, safe to discard exception.
                            }
                        }
                    }
                }
            }
        }

        public string Name
        {
            get { return innerCache.Name; }
        }

        /// <summary>
        /// Places an item into the cache.  This item has no policies associated with it, so it will stay in the cache indefinitely, 
        /// or until calls to Remove or Scavenge are made.
        /// </summary>
        /// <param name="key">The key at which to cache the value.</param>
        /// <param name="item">The value to be cached.</param>
        public void Put(object key, object item)
        {
            // Writes are not persisted here. They reach storage only on the next timer tick or an
            // explicit Persist call.
            innerCache.Put(key, item);
        }

        /// <summary>
        /// These overloads are explicit implementations, reachable only through an ICache
        /// reference.
        /// </summary>
        void ICache.Put(object key, object item, params ICacheValuePolicy[] policies)
        {
            innerCache.Put(key, item, policies);
        }

        void ICache.Put(object key, object item, TimeSpan absoluteExpiration)
        {
            innerCache.Put(key, item, absoluteExpiration);
        }

        public void Clear()
        {
            innerCache.Clear();
        }

        public bool Contains(object key)
        {
            return innerCache.Contains(key);
        }

        public int Count
        {
            get { return innerCache.Count;  }
        }

        public object Get(object key)
        {
            return innerCache.Get(key);
        }

        public object this[object key]
        {
            get
            {
                return innerCache[key];
            }
            set
            {
                innerCache[key] = value;
            }
        }

        public void Remove(object key)
        {
            innerCache.Remove(key);
        }

        public bool SupportsPersistence
        {
            get { return innerCache.SupportsPersistence;  }
        }

        public void Persist()
        {
            innerCache.Persist();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); 
        }

        private bool _disposed;

		/// <summary>
		/// Stops the persistance timer and disposes the inner cache.
		/// </summary>
        public void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (tmr != null)
                    {
                        tmr.Dispose();
                    }
                    // The persister owns the wrapped cache: disposing it disposes the inner cache
                    // too.
                    this.innerCache.Dispose();
                }
            }
            // Set unconditionally, so a second Dispose call does nothing.
            _disposed = true;
        }

        /// <summary>
        /// Passes false, so neither the timer nor the inner cache is touched from the finalizer
        /// thread.
        /// </summary>
        ~CacheIntervalPersister() { Dispose(false); }
    }
}
