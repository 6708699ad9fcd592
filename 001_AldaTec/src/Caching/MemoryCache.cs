using System;
using System.Collections;
using System.Security.Principal;
using System.Threading;

using AldaTec.Common.Caching;
using AldaTec.Security;
using AldaTec.Diagnostics;

namespace Caching
{
    /// <summary>
    /// Base class of caches that are scavenged by a scavenger policy and that may
    /// pass work on to a next cache tier.
    /// </summary>
    [Serializable]
    abstract class ScavengedCache: IScavengedCache, ICache, IDisposable
    {
        /// <summary>
        /// Creates a cache with the given name.
        /// </summary>
        /// <param name="name">Name of the cache. May not be <b>null</b> or empty.</param>
        protected ScavengedCache(string name)
        {
            // Default properties and values.
            this.cacheName = "unnamed";
            // The defaults are assigned before the name checks, so a cache that fails validation
            // never exists half-built.
            this.defaultValuePolicies = new CacheValuePolicy[0];
            // A negative interval means no timer, because the ScavengingInterval setter only
            // starts one for a positive tick count.
            this.scavengingInterval = TimeSpan.FromMilliseconds(-1);
            this.maxItemCount = 1000;
            // With the defaults, put-time scavenging starts at 1200 entries while the timer aims
            // for 1000; see Overfull.
            this.scavengeImmediatelyItemCount = 1200;
            this.scavengeImmediatelyMargin = 0.2f;

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            else if (name == "")
            {
                throw new ArgumentException("Cache name cannot be empty");
            }

            this.cacheName = name;
            // The callback is created once; the timer itself is only created after Init.
            this.scavengerThreadCallback = new TimerCallback(this.OnScavengeTimer);
        }

        /// <summary>
        /// See <see cref="Name"/>.
        /// </summary>
        [NonSerialized]
        protected string cacheName;

        /// <summary>
        /// Timer that periodically runs the scavenger, every <see cref="ScavengingInterval"/>.
        /// </summary>
        [NonSerialized]
        private Timer scavengerThread;

        /// <summary>
        /// The object representing the timer callback.
        /// </summary>
        [NonSerialized]
        private TimerCallback scavengerThreadCallback;

        /// <summary>
        /// You must not invoke this directly. It is invoked by the scavenger timer.
        /// </summary>
        /// <param name="state">This object is <b>null</b>, because we do not care about any state.</param>
        protected void OnScavengeTimer(object state)
        {
            // The lock guards only the busy flag, and the scavenge itself runs outside it. A timer
            // tick that arrives while a scavenge is running returns at once instead of
            // overlapping.
            lock (this)
            {
                // If the scavenger thread is already busy, there's nothing we have to worry about.
                if (this.scavenging)
                {
                    return;
                }

                this.scavenging = true;
            }

            if (this.scavengerImpersonator != null)
            {
                // Scavenging runs under the configured identity. Undo sits in finally so the pool
                // thread gets its own identity back even if Scavenge throws.
                this.scavengerImpersonator.Impersonate();

                try
                {
                    this.scavengerPolicy.Scavenge(this, ScavengingContext.Timer);
                }
                finally
                {
                    this.scavengerImpersonator.Undo();
                }
            }
            else
            {
                this.scavengerPolicy.Scavenge(this, ScavengingContext.Timer);
            }

            lock (this)
            {
                this.scavenging = false;
            }
        }

        /// <summary>
        /// A scavenger policy must be defined before calling <see cref="Init"/>.
        /// </summary>
        protected CacheScavengerPolicy scavengerPolicy;

        /// <summary>
        /// See <see cref="DefaultValuePolicies"/>.
        /// </summary>
        [NonSerialized]
        protected CacheValuePolicy[] defaultValuePolicies;

        /// <summary>
        /// See <see cref="ScavengingInterval"/>.
        /// </summary>
        [NonSerialized]
        protected TimeSpan scavengingInterval;

        /// <summary>
        /// See <see cref="MaxItemCount"/>.
        /// </summary>
        [NonSerialized]
        private int maxItemCount;

        /// <summary>
        /// See <see cref="ScavengeImmediatelyItemCount"/>.
        /// </summary>
        [NonSerialized]
        private int scavengeImmediatelyItemCount;

        /// <summary>
        /// See <see cref="ScavengeImmediatelyMargin"/>.
        /// </summary>
        [NonSerialized]
        private float scavengeImmediatelyMargin;

        /// <summary>
        /// See <see cref="GetNextCache"/>.
        /// </summary>
        [NonSerialized]
        private ScavengedCache nextCache;

        /// <summary>
        /// <b>true</b> if the cache has been disposed, IE, the cache is shutting down
        /// or going away.
        /// </summary>
        [NonSerialized]
        protected bool disposed;

        /// <summary>
        /// See <see cref="ReinitializeValuePoliciesOnPromotionAndDemotion"/>.
        /// </summary>
        [NonSerialized]
        protected bool reinitializeValuePolicies;

        /// <summary>
        /// <b>true</b> once <see cref="Init"/> has been called.
        /// </summary>
        [NonSerialized]
        protected bool initialized;

        /// <summary>
        /// A cache can run in the context of a particular security identity (eg, a specific
        /// user or system service account). This is an impersonator, constructed from
        /// whatever <see cref="WindowsIdentity"/> is assigned to <see cref="ScavengerThreadIdentity"/>.
        /// </summary>
        [NonSerialized]
        protected Impersonator scavengerImpersonator;

        /// <summary>
        /// <b>true</b> if the scavenger thread is already busy, and if so, attempts
        /// by other timer callbacks to execute a scavenge will return right away.
        /// </summary>
        [NonSerialized]
        protected bool scavenging;

        /// <summary>
        /// Overriden in derived class to enable <see cref="ScavengedCache"/>
        /// to iteratively invoke functionality on differnet local and remote implementations
        /// of caches.
        /// </summary>
        /// <param name="key">The key of the entry.</param>
        /// <param name="itemDataRelevent"><b>true</b> if the item data is needed.</param>
        /// <returns>The entry, or <b>null</b>.</returns>
        internal abstract CacheEntry GetFromLocalCache(object key, bool itemDataRelevent);

        /// <summary>
        /// Overriden in derived class to enable <see cref="ScavengedCache"/>
        /// to iteratively invoke functionality on the local cache.
        /// </summary>
        /// <param name="entry">The entry to store.</param>
        internal abstract void PutInLocalCache(CacheEntry entry);

        /// <summary>
        /// Overriden in derived class to enable <see cref="ScavengedCache"/>
        /// to iteratively invoke functionality on the local cache.
        /// </summary>
        /// <param name="key">The key of the entry to remove.</param>
        internal abstract void RemoveFromLocalCache(object key);

        /// <summary>
        /// Overriden in derived class to enable <see cref="ScavengedCache"/>
        /// to iteratively invoke functionality on the local cache.
        /// </summary>
        protected abstract void ClearLocalCache();

        /// <summary>
        /// Overriden in derived class to enable <see cref="ScavengedCache"/>
        /// to iteratively invoke functionality on the local cache.
        /// </summary>
        /// <param name="key">The key to look for.</param>
        /// <returns><b>true</b> if the local cache holds a value for the key.</returns>
        protected abstract bool ContainsLocally(object key);

        /// <summary>
        /// Overridable flag indicating if the local cache supports persistence.
        /// </summary> 
        protected abstract bool LocalCacheSupportsPersistence
        {
            get;
        }

        #region ICacheMetadata Members

        /// <summary>
        /// <see cref="ICacheMetadata.DefaultValuePolicies"/>
        /// </summary>
        public ICacheValuePolicy[] DefaultValuePolicies
        {
            get
            {
                return this.defaultValuePolicies;
            }
        }

        /// <summary>
        /// <see cref="ICacheMetadata.SetDefaultValuePolicies"/>
        /// </summary>
        public void SetDefaultValuePolicies(params ICacheValuePolicy[] policies)
        {
            // The caller's array is copied, so later edits to it do not affect this cache. Every
            // element must be a CacheValuePolicy, otherwise Array.Copy throws
            // InvalidCastException.
            CacheValuePolicy[] list = new CacheValuePolicy[policies.Length];
            Array.Copy(policies, 0, list, 0, policies.Length);

            this.defaultValuePolicies = list;

            if (this.nextCache != null)
            {
                // The original array is passed on, and each tier makes its own copy.
                this.nextCache.SetDefaultValuePolicies(policies);
            }
        }

        /// <summary>
        /// A global promote and demote behavior.
        /// </summary>
        public bool ReinitializeValuePoliciesOnPromotionAndDemotion
        {
            get
            {
                return this.reinitializeValuePolicies;
            }
            set
            {
                this.reinitializeValuePolicies = value;

                if (this.nextCache != null)
                {
                    // The setting is passed down to every tier in the chain.
                    this.nextCache.ReinitializeValuePoliciesOnPromotionAndDemotion = value;
                }
            }
        }


        #endregion

        #region IScavengedCacheMetadata Members

        /// <see cref="IScavengedCacheMetadata.ScavengerPolicy" />
        public ICacheScavengerPolicy ScavengerPolicy
        {
            get
            {
                return this.scavengerPolicy;
            }
            set
            {
                // A policy can be set only once per cache.
                if (this.scavengerPolicy != null)
                {
                    throw new CacheConfigurationException("You may only set the scavenger policy exactly once!");
                }

                CacheScavengerPolicy policy = (CacheScavengerPolicy)value;
                // One policy instance belongs to exactly one cache: the first cache to take it
                // marks it, and any later cache is refused.
                if (policy.IsDirty())
                {
                    throw new CacheConfigurationException("You may only use a scavenger policy instance on one cache!");
                }

                this.scavengerPolicy = policy;
                policy.MarkDirty(true);
            }
        }

        /// <see cref="IScavengedCacheMetadata.ScavengingInterval" />
        public TimeSpan ScavengingInterval
        {
            get
            {
                return scavengingInterval;
            }
            set
            {
                this.scavengingInterval = value;
                if (this.scavengerThread == null)
                {
                    // Before Init the value is only stored; Init assigns it again to start the
                    // timer. The first tick comes one full interval after start.
                    if ((value.Ticks > 0) && (this.initialized))
                    {
                        this.scavengerThread = new Timer(this.scavengerThreadCallback, null, this.scavengingInterval, this.scavengingInterval);
                    }
                }
                else
                {
                    if ((value.Ticks > 0) && (this.initialized))
                    {
                        this.scavengerThread.Change(this.scavengingInterval, this.scavengingInterval);
                    }
                    else
                    {
                        // There is no way to cause a timer to simply stop without totally
                        // disposing and reinitializing it.
                        if (this.scavengerThread != null)
                        {
                            Timer timerToBeDisposed = this.scavengerThread;
                            // The field is cleared before disposing, so no later call reuses the
                            // disposed timer.
                            this.scavengerThread = null;
                            try
                            {
                                timerToBeDisposed.Dispose();
                            }
                            catch (ObjectDisposedException)
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <see cref="IScavengedCacheMetadata.MaxItemCount"/>
        public int MaxItemCount
        {
            get
            {
                return this.maxItemCount;
            }
            set
            {
                this.maxItemCount = value;

                // Keeps ScavengeImmediatelyItemCount >= MaxItemCount. For example, setting 1500
                // with the default 1200 raises it to 1500.
                if (this.maxItemCount > this.scavengeImmediatelyItemCount)
                {
                    this.scavengeImmediatelyItemCount = this.maxItemCount;
                }
            }
        }

        /// <see cref="IScavengedCacheMetadata.ScavengeImmediatelyItemCount"/>
        public int ScavengeImmediatelyItemCount
        {
            get
            {
                return this.scavengeImmediatelyItemCount;
            }
            set
            {
                this.scavengeImmediatelyItemCount = value;

                // The same invariant from the other side: setting 800 while MaxItemCount is 1000
                // lowers MaxItemCount to 800.
                if (this.maxItemCount > this.scavengeImmediatelyItemCount)
                {
                    this.maxItemCount = this.scavengeImmediatelyItemCount;
                }
            }
        }

        /// <see cref="IScavengedCacheMetadata.ScavengeImmediatelyMargin"/>
        public float ScavengeImmediatelyMargin
        {
            get
            {
                return this.scavengeImmediatelyMargin;
            }
            set
            {
                this.scavengeImmediatelyMargin = value;

                // The margin is clamped to [0, 1] because it scales a number of items in Overfull.
                if (this.scavengeImmediatelyMargin > 1.0f)
                {
                    this.scavengeImmediatelyMargin = 1.0f;
                }

                if (this.scavengeImmediatelyMargin < 0.0f)
                {
                    this.scavengeImmediatelyMargin = 0.0f;
                }
            }
        }

        /// <see cref="IScavengedCacheMetadata.ScavengerThreadIdentity"/>
        public WindowsIdentity ScavengerThreadIdentity
        {
            set
            {
                // Null removes impersonation, so scavenging then runs under the timer thread's own
                // identity.
                if (value != null)
                {
                    this.scavengerImpersonator = new Impersonator(value);
                }
                else
                {
                    this.scavengerImpersonator = null;
                }

                if (this.nextCache != null)
                {
                    this.nextCache.ScavengerThreadIdentity = value;
                }
            }
        }

        /// <summary>
        /// Gets the next cache tier, or <b>null</b>.
        /// </summary>
        /// <returns>The next cache tier.</returns>
        internal ScavengedCache GetNextCache()
        {
            return this.nextCache;
        }

        /// <summary>
        /// Sets the next cache tier. Not allowed after <see cref="Init"/>.
        /// </summary>
        /// <param name="cache">The next cache tier.</param>
        internal void SetNextCache(ScavengedCache cache)
        {
            // The tier chain is fixed once Init has run.
            if (this.initialized)
            {
                throw new CacheConfigurationException("Cannot set NextCache after Init() called.");
            }

            this.nextCache = cache;
        }

        #endregion

        #region ICache Members

        /// <see cref="ICache.Init"/>
        public virtual void Init()
        {
            lock (this)
            {
                // Init requires a scavenger policy and may run only once per cache.
                if (this.scavengerPolicy == null)
                {
                    throw new CacheConfigurationException("You MUST have a scavenger policy defined by now");
                }

                if (this.initialized)
                {
                    throw new CacheConfigurationException("Init() was called a 2nd time -- not allowed");
                }
                // initialized must be true before the interval is reassigned, because the setter
                // starts the timer only for initialized caches.
                this.initialized = true;

                // Reset the interval to force the timer to be set.
                this.ScavengingInterval = this.ScavengingInterval;
            }

            // The next tier is initialized outside this cache's lock. It must not have been
            // initialized already, or its Init throws.
            if (this.nextCache != null)
            {
                this.nextCache.Init();
            }
        }

        /// <see cref="ICache.SupportsPersistence"/>
        public bool SupportsPersistence
        {
            get
            {
                // Persistence is available if any tier in the chain supports it.
                return this.LocalCacheSupportsPersistence || ((this.nextCache != null) && (this.nextCache.SupportsPersistence));
            }
        }

        /// <see cref="ICache.Persist"/>
        public virtual void Persist()
        {
            lock (this)
            {
                logger.Info("'" + this.cacheName + "' persisted", new object[0]);

                // In the Persist context, Overfull always returns true.
                this.scavengerPolicy.Scavenge(this, ScavengingContext.Persist);

                // This cache's lock stays held while every lower tier persists.
                if (this.nextCache != null)
                {
                    this.nextCache.Persist();
                }
            }
        }

        /// <see cref="ICache.Name"/>
        public string Name
        {
            get
            {
                return cacheName;
            }
        }

        /// <see cref="ICache.Put(object,object,ICacheValuePolicy[])"/>
        public void Put(object key, object item, params ICacheValuePolicy[] valuePolicies)
        {
            if (!this.initialized)
            {
                throw new CacheNotInitializedException("Cache is not initialized. Call Init() before use.");
            }

            // The caller's array is not kept; every element must be a CacheValuePolicy, or
            // Array.Copy throws InvalidCastException.
            CacheValuePolicy[] vpCopy = new CacheValuePolicy[valuePolicies.Length];
            Array.Copy(valuePolicies, 0, vpCopy, 0, valuePolicies.Length);

            // Passing this makes PutEntry lock on the cache itself, the same monitor that Get,
            // Remove and Clear use.
            this.PutEntry(key, item, vpCopy, this);
        }

        /// <see cref="ICache.Put(object,object,TimeSpan)"/>
        public void Put(object key, object item, TimeSpan absoluteExpiration)
        {
            // Only the expiration policy applies; the default value policies are not added.
            this.Put(key, item, CacheFactory.CreateAbsoluteExpirationValuePolicy(absoluteExpiration));
        }

        /// <see cref="ICache.Put(object,object)"/>
        public void Put(object key, object item)
        {
            // Each put gets its own reinitialized instances of the default policies. With no
            // defaults the entry has no policies.
            ICacheValuePolicy[] dvp = this.GetReinitializedPolicies(key, item);
            this.Put(key, item, dvp);
        }

        /// <see cref="ICache.Get"/>
        public object Get(object key)
        {
            if (!this.initialized)
            {
                throw new Exception("Cache is not initialized. Call Init() before use.");
            }

            CacheEntry entry;
            object ret;

            lock (this)
            {
                // May promote an entry from a lower tier into this one while the lock is held.
                entry = this.IntermediateGet(key);

                if (entry == null)
                {
                    return null;
                }

                // An entry without a value reads the same as a miss, so a null result does not
                // tell the two apart.
                if (!entry.HasValue)
                {
                    return null;
                }

                ret = entry.GetItem();
            }

            return ret;
        }

        /// <see cref="ICache.this"/>
        public object this[object key]
        {
            get
            {
                return this.Get(key);
            }
            set
            {
                this.Put(key, value);
            }
        }

        /// <see cref="ICache.Remove"/>
        public void Remove(object key)
        {
            lock (this)
            {
                this.RemoveEntry(key);

                // Removes the key from every tier, taking each lower tier's lock while this one is
                // still held.
                if (this.GetNextCache() != null)
                {
                    this.GetNextCache().Remove(key);
                }
            }
        }

        /// <see cref="ICache.Clear"/>
        public void Clear()
        {
            if (!this.initialized)
            {
                throw new CacheNotInitializedException("Cache is not initialized. Call Init() before use.");
            }

            lock (this)
            {
                this.ClearLocalCache();

                if (this.nextCache != null)
                {
                    this.nextCache.Clear();
                }
            }
        }

        /// <see cref="ICache.Contains"/>
        public bool Contains(object key)
        {
            // Runs without taking the lock and never promotes; lower tiers are only asked when
            // this tier has no usable entry.
            if (this.ContainsLocally(key))
            {
                return true;
            }

            if (this.nextCache != null)
            {
                return this.nextCache.Contains(key);
            }

            return false;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the cache.
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Finalizer; calls <see cref="Dispose"/>.
        /// </summary>
        ~ScavengedCache()
        {
            // Runs on the finalizer thread; the base Dispose does nothing, so any cleanup comes
            // from overrides.
            this.Dispose();
        }
        #endregion

        /// <summary>
        /// Number of entries in the local cache.
        /// </summary>
        public abstract int Count
        {
            get;
        }

        /// <summary>
        /// Looks up an entry locally, and otherwise in the next cache tier, promoting it if found there.
        /// </summary>
        /// <param name="key">The key to look for.</param>
        /// <returns>The entry, or <b>null</b>.</returns>
        protected virtual CacheEntry IntermediateGet(object key)
        {
            CacheEntry entry = this.GetFromLocalCache(key, true);

            if (entry == null)
            {
                if (this.nextCache != null)
                {
                    // A hit in a lower tier is copied into this tier only if it still has a value;
                    // the returned entry is the one from the lower tier.
                    entry = this.nextCache.IntermediateGet(key);

                    if (entry != null)
                    {
                        if (entry.HasValue)
                        {
                            this.scavengerPolicy.Promote(this, entry.GetKey(), entry.GetItem(), entry.GetValuePolicies());
                        }
                    }
                }
            }
            else
            {
                // The entry is fetched again without item data for the policy's access
                // bookkeeping.
                CacheEntry force = this.GetFromLocalCache(key, false);

                this.scavengerPolicy.Accessed(force);
            }

            return entry;
        }

        /// <summary>
        /// Removes an entry from the local cache and disposes it.
        /// </summary>
        /// <param name="key">The key of the entry.</param>
        internal void RemoveEntry(object key)
        {
            CacheEntry forcePersistence = this.GetFromLocalCache(key, false);
            if (forcePersistence != null)
            {
                // Unregister entry with scavenger policy
                if (forcePersistence.GetTag() != null)
                {
                    // Only tagged entries are unregistered. The entry leaves the policy and the
                    // local store before it is disposed.
                    this.scavengerPolicy.UnregisterCacheEntry(forcePersistence);
                }

                this.RemoveFromLocalCache(key);
                forcePersistence.Dispose();
            }
        }

        /// <summary>
        /// Hands an entry to the scavenger policy for demotion.
        /// </summary>
        /// <param name="key">The key of the entry.</param>
        /// <param name="item">The cached item.</param>
        /// <param name="vpList">The value policies of the entry.</param>
        /// <param name="promoteSource">The source of the entry.</param>
        internal void DemoteEntry(object key, object item, CacheValuePolicy[] vpList, object promoteSource)
        {
            this.scavengerPolicy.Demote(this, key, item, vpList, promoteSource);
        }

        /// <summary>
        /// Tells if the cache holds more entries than allowed in the given context.
        /// </summary>
        /// <param name="context">Why the scavenger runs.</param>
        /// <returns><b>true</b> if entries should be scavenged.</returns>
        internal virtual bool Overfull(ScavengingContext context)
        {
            if (context == ScavengingContext.Persist)
            {
                // Persisting always counts as overfull, so every entry is handed to the policy.
                return true;
            }

            if (context == ScavengingContext.Timer)
            {
                bool ret = this.Count > this.maxItemCount;
                return ret;
            }

            // In the put context the threshold lies between the two counts. With the defaults:
            // (1200 - 1000) * 0.2 = 40, so the cache is overfull above 1160 entries.
            int secondsMargin = this.scavengeImmediatelyItemCount - this.maxItemCount;
            if (secondsMargin < 0)
            {
                secondsMargin = 0;
            }

            secondsMargin = (int)(secondsMargin * this.scavengeImmediatelyMargin);

            int immediateMax = this.scavengeImmediatelyItemCount - secondsMargin;

            return this.Count > immediateMax;
        }

        /// <summary>
        /// Tells if a put must scavenge first.
        /// </summary>
        /// <returns><b>true</b> if the count has reached <see cref="ScavengeImmediatelyItemCount"/>.</returns>
        internal virtual bool ScavengeAtPutTime()
        {
            // With the defaults this is true once the cache holds 1200 entries.
            return this.Count >= this.scavengeImmediatelyItemCount;
        }

        internal void PutEntry(object key, object item, CacheValuePolicy[] vpList, object doNotReplaceListenerOnPromote)
        {
            lock (doNotReplaceListenerOnPromote)
            {
                // The old entry is removed first, so it is unregistered and disposed and no longer
                // counts toward the put-time check.
                this.RemoveEntry(key);

                // If we've reached the immediate scavenging count, we must scavenge here.
                if (this.ScavengeAtPutTime())
                {
                    this.scavengerPolicy.Scavenge(this, ScavengingContext.Put);
                }

                CacheEntry ce = new CacheEntry(key, item, vpList);
                // The entry is registered with the policy before it becomes visible in the local
                // store.
                this.scavengerPolicy.RegisterCacheEntry(ce);
                this.PutInLocalCache(ce);
            }
        }

        /// <summary>
        /// Creates reinitialized copies of the given value policies.
        /// </summary>
        /// <param name="item">The cached item.</param>
        /// <param name="key">The key of the item.</param>
        /// <param name="overrideVPs">The value policies to reinitialize.</param>
        /// <returns>The reinitialized value policies.</returns>
        internal CacheValuePolicy[] CreateReinitializedPolicies(object key, object item, CacheValuePolicy[] overrideVPs)
        {
            // We need a list of VPs for this cache tier, reinitialized based on
            // current environment.
            CacheValuePolicy[] reinitializedVPs = new CacheValuePolicy[overrideVPs.Length];

            // Create a new value policies based on the existing ones.
            for (int i = 0; i < overrideVPs.Length; i++)
            {
                // Each policy builds a fresh instance for this key and item. An empty input yields
                // an empty result, and a null element throws.
                reinitializedVPs[i] = overrideVPs[i].CreateReinitializedInstance(key, item);
            }
            return reinitializedVPs;
        }

        /// <summary>
        /// Gets reinitialized copies of the default value policies.
        /// </summary>
        /// <param name="item">The cached item.</param>
        /// <param name="key">The key of the item.</param>
        /// <returns>The reinitialized default value policies.</returns>
        internal ICacheValuePolicy[] GetReinitializedPolicies(object key, object item)
        {
            return this.CreateReinitializedPolicies(key, item, this.defaultValuePolicies);
        }

        /// <summary>
        /// Restores persisted entries; the base implementation passes on to the next cache tier.
        /// </summary>
        /// <returns><b>true</b> if successful.</returns>
        internal virtual bool Unpersist()
        {
            logger.Info("'" + this.cacheName + "' unpersisted", new object[0]);

            // With no next tier this returns true. Otherwise the result is whatever the lower
            // tiers report.
            return ((this.nextCache == null) || this.nextCache.Unpersist());
        }

        #region Logging Stuff

        /// <summary>
        /// Each class keeps its own static logger under its own name.
        /// </summary>
        private static readonly AldaTec.Diagnostics.ILog logger = AldaTec.Diagnostics.LogManager.GetLogger("AbstractScavengedCache");

        #endregion

    }

    /// <summary>
    /// A scavenged cache that keeps its entries in memory.
    /// </summary>
    [Serializable]
    class MemoryCache: ScavengedCache, IMemoryCache
    {
        /// <summary>
        /// Creates a memory cache with the given name.
        /// </summary>
        /// <param name="name">Name of the cache.</param>
        public MemoryCache(string name): base(name)
        {
        }

        /// <summary>
        /// Keys are compared with Equals and GetHashCode. The table relies on the callers' locks
        /// for thread safety.
        /// </summary>
        protected IDictionary entries = new Hashtable();

        protected override void ClearLocalCache()
        {
            // Removing keys while enumerating the Hashtable would invalidate the enumerator, so
            // each round starts a fresh one and removes the first key. RemoveEntry also
            // unregisters and disposes each entry.
            while (this.entries.Keys.Count > 0)
            {
                IEnumerator iter = this.entries.Keys.GetEnumerator();
                iter.MoveNext();
                object key = iter.Current;
                this.RemoveEntry(key);
            }
        }

        public override int Count
        {
            get
            {
                return this.entries.Count;
            }
        }

        public override void Dispose()
        {
            // The disposed flag makes repeated calls, including the one from the finalizer, do
            // nothing.
            if (!this.disposed)
            {
                lock (this)
                {
                    this.disposed = true;
                    // A negative interval disposes the scavenger timer.
                    this.ScavengingInterval = TimeSpan.FromMilliseconds(-1);
                }

                base.Dispose();
            }
        }

        internal override CacheEntry GetFromLocalCache(object key, bool includeData)
        {
            // includeData plays no part here because in-memory entries always hold their data. A
            // missing key yields null.
            return (CacheEntry)this.entries[key];
        }

        internal override void PutInLocalCache(CacheEntry entry)
        {
            // An existing entry under the same key is silently replaced.
            this.entries[entry.GetKey()] = entry;
        }

        internal override void RemoveFromLocalCache(object key)
        {
            // Removing an absent key does nothing.
            this.entries.Remove(key);
        }

        protected override bool ContainsLocally(object key)
        {
            CacheEntry ce = this.GetFromLocalCache(key, true);
            // An entry without a value counts as absent.
            return ((ce != null) && ce.HasValue);
        }

        protected override bool LocalCacheSupportsPersistence
        {
            get
            {
                // Persistence is only possible through a lower tier.
                return false;
            }
        }

        #region ICache Members

        public override void Init()
        {
            // The message is logged before base.Init, so it appears even when Init throws.
            logger.Info("'" + this.cacheName + "' initing", new object[0]);

            base.Init();
        }

        #endregion

        #region Logging Stuff

        private static readonly AldaTec.Diagnostics.ILog logger = AldaTec.Diagnostics.LogManager.GetLogger("MemoryCache");

        #endregion

    }

}
