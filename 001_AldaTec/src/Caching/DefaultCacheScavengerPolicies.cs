using System;
using System.Xml.Serialization;
using AldaTec.Diagnostics;
using AldaTec.Collections.Generic;

namespace Caching
{
    /// <summary>
    /// Base class for cache scavenger policies.
    /// </summary>
    [Serializable]
    abstract class CacheScavengerPolicy : AldaTec.Common.Caching.ICacheScavengerPolicy
    {
        bool dirty;

        /// <summary>
        /// Defaults to true, so invalid entries are swept before size-based scavenging unless this
        /// is switched off.
        /// </summary>
        protected bool alwaysScavengeInvalid = true;

        /// <summary>
        /// Gets or sets whether this scavenger will always remove invalid entries,
        /// regardless of overfullness.
        /// </summary>
        /// <value><c>true</c> if this scavenger is to always remove invalid entries.</value>
        public bool AlwaysScavengeInvalidEntries
        {
            get { return alwaysScavengeInvalid; }
            set { alwaysScavengeInvalid = value; }
        }

        /// <summary>
        /// Indicates whether this policy has been marked dirty.
        /// </summary>
        /// <returns><c>true</c> if the policy is dirty.</returns>
        internal bool IsDirty()
        {
            return dirty;
        }

        /// <summary>
        /// Marks this policy as dirty.
        /// </summary>
        /// <param name="value">Ignored; the policy is always marked dirty.</param>
        internal void MarkDirty(bool value)
        {
            dirty = true;
        }

        /// <summary>
        /// Registers a cache entry with this scavenging container.
        /// </summary>
        /// <param name="entry">The cache entry to register.</param>
        internal abstract void RegisterCacheEntry(CacheEntry entry);

        /// <summary>
        /// Unregisters a cache entry with this scavenging container.
        /// </summary>
        /// <param name="entry">The cache entry to unregister.</param>
        internal abstract void UnregisterCacheEntry(CacheEntry entry);

        /// <summary>
        /// Registers an access to a cache entry.
        /// </summary>
        /// <param name="entry">The cache entry that was accessed.</param>
        internal abstract void Accessed(CacheEntry entry);

        /// <summary>
        /// Indicates whether an entry is actually valid; i.e. if it must not
        /// be removed.
        /// </summary>
        /// <param name="entry">The cache entry to test.</param>
        /// <returns>Whether the entry should be kept (instead of scavenged).</returns>
        internal abstract bool ShouldKeep(CacheEntry entry);

        /// <summary>
        /// Performs scavenging on the cache.
        /// </summary>
        internal abstract void Scavenge(ScavengedCache cache,
            AldaTec.Common.Caching.ScavengingContext context);

        /// <summary>
        /// Promotes a cache item.
        /// </summary>
        internal abstract void Promote(ScavengedCache target, object key, object item,
            CacheValuePolicy[] valuePolicies);

        /// <summary>
        /// Demotes a cache item.
        /// </summary>
        internal abstract void Demote(ScavengedCache target, object key, object item,
            CacheValuePolicy[] valuePolicies, object schloss);

        /// <summary>
        /// Indicates whether the cache is too full.
        /// </summary>
        /// <param name="cache">The cache object to test.</param>
        /// <returns><c>true</c> if the cache is overfull.</returns>
        internal abstract bool Overfull(ScavengedCache cache,
            AldaTec.Common.Caching.ScavengingContext context);

        /// <summary>
        /// Initializes a cache policy instance.
        /// </summary>
        protected CacheScavengerPolicy()
        {
        }
    }

    /// <summary>
    /// Implements a first-in/first-out scavenging policy. Every entry, every ScavengingPriority-th time
    /// the scavenger runs, is considered for scavenging. The oldest of these are removed. The cache
    /// tends to become underfull by the scavenging priority.
    /// </summary>
    [Serializable]
    class FifoScavengerPolicy : CacheScavengerPolicy,
        AldaTec.Common.Caching.IFIFOCacheScavengerPolicy
    {
        /// <summary>
        /// head is the oldest entry and tail the newest. The list is threaded through each entry's
        /// tag, which holds its EntryLink. Link overwrites that tag, so an entry can sit in only
        /// one such list.
        /// </summary>
        protected CacheEntry head, tail;

        /// <summary>
        /// Must be at least 2. Scavenge leaves its inner loop whenever count is a multiple of this
        /// value. With 1 the inner loop never runs and the outer loop never ends; 0 throws
        /// DivideByZeroException.
        /// </summary>
        public int ScavengingPriority
        {
            get
            {
                return priority;
            }
            set
            {
                priority = value;
            }
        }

        /// <summary>
        /// Gets the number of cache entries recorded in this policy.
        /// </summary>
        /// <returns>The number of cache entries recorded in this policy.</returns>
        protected new int IsDirty()
        {
            // Walks the whole list, so the cost is O(n). Scavenge calls it only when debug logging
            // is enabled.
            int result = 0;
            CacheEntry cur = head;
            while (cur != null)
            {
                result++;
                EntryLink entryData = (EntryLink)cur.GetTag();
                cur = entryData.Next;
            }
            return result;
        }

        /// <summary>
        /// Prints out the status of the cache.
        /// </summary>
        protected void PrintEntries()
        {
            CacheEntry cur = head;
            while (cur != null)
            {
                Console.Out.Write(cur.GetKey() + ", ");
                EntryLink entryData = (EntryLink)cur.GetTag();
                cur = entryData.Next;
            }
            Console.Out.WriteLine();
        }

        /// <summary>
        /// Removes the FIFO entry data from an entry.
        /// </summary>
        /// <param name="entry">The entry whose data is to be removed.</param>
        protected void Unlink(CacheEntry entry)
        {
            // entry must currently be linked. Its own Previous and Next are left in place, which
            // lets Scavenge step to Next after unregistering it.
            EntryLink fed = (EntryLink)entry.GetTag();

            // fix links to neighbours
            if (fed.Previous != null)
            {
                EntryLink fedPrev = (EntryLink)fed.Previous.GetTag();
                fedPrev.Next = fed.Next;
            }
            else
            {
                head = fed.Next;
            }

            if (fed.Next != null)
            {
                EntryLink fedNext = (EntryLink)fed.Next.GetTag();
                fedNext.Previous = fed.Previous;
            }
            else
            {
                tail = fed.Previous;
            }
        }

        /// <summary>
        /// Chains the FIFO entry data into an entry.
        /// </summary>
        /// <param name="entry">The entry whose data is to be added.</param>
        protected void Link(CacheEntry entry)
        {
            // A fresh EntryLink replaces the tag, so a linked entry must be unlinked first.
            // Otherwise its old neighbours keep pointing at it.
            EntryLink fed = new EntryLink();
            entry.SetTag(fed);

            fed.Previous = tail;

            if (tail != null)
            {
                EntryLink fedTail = (EntryLink)tail.GetTag();
                fedTail.Next = entry;
            }

            if (head == null)
            {
                head = entry;
            }

            // The new entry always becomes the tail; head changes only when the list was empty.
            fed.Next = null;
            tail = entry;
        }

        /// <summary>
        /// Registers a cache entry with this scavenging container.
        /// </summary>
        /// <param name="entry">The cache entry to register.</param>
        internal override void RegisterCacheEntry(CacheEntry entry)
        {
            Link(entry);
        }

        /// <summary>
        /// Unregisters a cache entry with this scavenging container.
        /// </summary>
        /// <param name="entry">The cache entry to unregister.</param>
        internal override void UnregisterCacheEntry(CacheEntry entry)
        {
            Unlink(entry);
        }

        /// <summary>
        /// Registers an access to a cache entry.
        /// </summary>
        /// <param name="entry">The cache entry that was accessed.</param>
        internal override void Accessed(CacheEntry entry)
        {
            // notify value policies
            CacheValuePolicy[] valuePolicies = entry.GetValuePolicies();
            // FIFO order is not changed on access; only the value policies are told.
            // LruScavengerPolicy adds the move to the tail.
            foreach (CacheValuePolicy valuePolicy in valuePolicies)
            {
                valuePolicy.Accessed(entry.GetKey(), entry.GetItem());
            }
        }

        /// <summary>
        /// Indicates whether a scavenged entry may be retained in the cache after scavenging.
        /// </summary>
        /// <param name="entry">The entry to be scavenged.</param>
        /// <returns><c>true</c> if the scavenged entry is still valid and may remain
        /// in the local cache.</returns>
        internal override bool ShouldKeep(CacheEntry entry)
        {
            return entry.IsValid();
        }

        /// <summary>
        /// Indicated whether the cache is full and the scavenger needs to do its job.
        /// </summary>
        /// <param name="cache">The cache to check.</param>
        /// <param name="context">The context in which the cache is used.</param>
        internal override bool Overfull(ScavengedCache cache, AldaTec.Common.Caching.ScavengingContext context)
        {
            // hand this question over to the cache itself
            return cache.Overfull(context);
        }

        /// <summary>
        /// Scavenges underutilized cache items.
        /// </summary>
        /// <param name="cache">The cache to scavenge.</param>
        /// <param name="context">The context in which the scavenger is operating.</param>
        internal override void Scavenge(ScavengedCache cache, AldaTec.Common.Caching.ScavengingContext context)
        {
            // this implementation removes entries from the underlying local cache starting from the oldest
            // entry; to avoid total emptying of the cache we skip every ScavengingPriority-th entry
            // and de-reference every other one; we also ignore the internal lookup policy
            int count = 1;

            // dump current state of cache
            if (FifoScavengerPolicy.log.IsDebugEnabled)
            {
                FifoScavengerPolicy.log.Debug("Cache " + cache.Name + "\t" +
                    "starting scavenge; " + cache.Count + " entries remain\t" + "(" + IsDirty() + ")");
            }

            // if we have been asked to do so, remove all invalid entries and don't bother
            // with the rest today
            if (AlwaysScavengeInvalidEntries && context != AldaTec.Common.Caching.ScavengingContext.Persist)
            {
                // start out from the oldest entry
                CacheEntry cur = head;
                // The invalid sweep is skipped in the Persist context. count carries over into the
                // second pass. When count++ hits a multiple of priority, the inner loop exits
                // without moving cur, so the lock is released, re-taken, and the same entry comes
                // next. With priority 2, one entry is handled per lock hold.
                while (cur != null)
                {
                    lock (cache)
                    {
                        while (cur != null && (count++ % priority) != 0)
                        {
                            // remove invalid entries
                            if (!cur.IsValid())
                            {
                                if (FifoScavengerPolicy.log.IsDebugEnabled)
                                {
                                    FifoScavengerPolicy.log.Debug("Scavenged invalidated:\t'" + cur.GetKey() +
                                        "'");
                                }

                                // The entry is unregistered before removal, so if removal throws
                                // it is already out of the FIFO list. Its tag still holds Next, so
                                // the walk continues.
                                UnregisterCacheEntry(cur);
                                try
                                {
                                    cache.RemoveFromLocalCache(cur.GetKey());
                                }
                                catch (CacheNotInitializedException ex)
                                {
                                    FifoScavengerPolicy.log.Warn("Scavenger\t" +
                                        "encountered\texception; continuing: " + ex.Message);
                                }
                            }

                            // step to next entry
                            EntryLink curData = (EntryLink)cur.GetTag();
                            cur = curData.Next;
                        }
                    }
                }
            }

            // start out from the oldest entry
            CacheEntry current = head;
            // The second pass starts again from the oldest entry and runs while the cache reports
            // overfull. Valid entries are copied to the next cache first, if there is one.
            while (Overfull(cache, context) && current != null)
            {
                lock (cache)
                {
                    while (Overfull(cache, context) && current != null && (count++ % priority) != 0)
                    {
                        try
                        {
                            if (cache.GetNextCache() != null && current.IsValid())
                            {
                                // move to next cache
                                if (FifoScavengerPolicy.log.IsDebugEnabled)
                                {
                                    FifoScavengerPolicy.log.Debug("Scavenger demotion-copied'" + current.GetKey() +
                                        "'");
                                }
                                cache.GetNextCache().DemoteEntry(current.GetKey(), current.GetItem(),
                                    current.GetValuePolicies(), cache.GetNextCache());
                            }

                            // In the Persist context entries are only copied, never removed.
                            // Overfull can stay true, and the loop then runs to the end of the
                            // list.
                            if (context != AldaTec.Common.Caching.ScavengingContext.Persist)
                            {
                                // dispose of entry
                                if (FifoScavengerPolicy.log.IsDebugEnabled)
                                {
                                    FifoScavengerPolicy.log.Debug("Scavenged '" + current.GetKey() +
                                        "'");
                                }
                                UnregisterCacheEntry(current);
                                cache.RemoveFromLocalCache(current.GetKey());
                            }
                        }
                        catch (CacheNotInitializedException ex)
                        {
                            // If demotion throws, the entry is neither unregistered nor removed;
                            // the walk logs and moves on.
                            FifoScavengerPolicy.log.Warn("Scavenger\t" +
                                "encountered\texception; continuing: " + ex.Message);
                        }

                        // step to next entry
                        EntryLink nextData = (EntryLink)current.GetTag();
                        // This read comes after UnregisterCacheEntry, which works because Unlink
                        // leaves the entry's own Next in place.
                        current = nextData.Next;
                    }
                }
            }
            if (FifoScavengerPolicy.log.IsDebugEnabled)
            {
                FifoScavengerPolicy.log.Debug("Cache " + cache.Name + "\t" +
                    "scavenging done; " + cache.Count + " entries remain\t" + "(" + IsDirty() + ")");
            }
        }

        /// <summary>
        /// Promotes a cache item.
        /// </summary>
        internal override void Promote(ScavengedCache target, object key, object item,
            CacheValuePolicy[] valuePolicies)
        {
            if (FifoScavengerPolicy.log.IsDebugEnabled)
            {
                FifoScavengerPolicy.log.Debug("Entry '" + key +
                    "' got promoted");
            }

            // reinitialize value policies if requested
            if (target.ReinitializeValuePoliciesOnPromotionAndDemotion)
            {
                // Reinitialized policies replace the ones passed in before the entry is stored.
                valuePolicies = target.CreateReinitializedPolicies(key, item, valuePolicies);
            }

            // store entry
            target.Put(key, item, valuePolicies);
        }

        /// <summary>
        /// Demotes a cache item.
        /// </summary>
        internal override void Demote(ScavengedCache target, object key, object item,
            CacheValuePolicy[] valuePolicies, object schloss)
        {
            if (FifoScavengerPolicy.log.IsDebugEnabled)
            {
                FifoScavengerPolicy.log.Debug("Entry '" + key +
                    "' got demoted");
            }

            // reinitialize value policies if requested
            if (target.ReinitializeValuePoliciesOnPromotionAndDemotion)
            {
                valuePolicies = target.CreateReinitializedPolicies(key, item, valuePolicies);
            }

            // use cache lock to store the entry
            target.PutEntry(key, item, valuePolicies, schloss);
        }

        /// <summary>
        /// A single static logger is shared by all FIFO and LRU instances.
        /// </summary>
        protected static readonly ILog log =
            LogManager.GetLogger("FIFOCacheScavengerPolicy");

        /// <summary>
        /// Holds private data for FIFO queues the cache policy.
        /// </summary>
        [Serializable]
        protected class EntryLink
        {
            /// <summary>
            /// Previous null marks the head, and Next null marks the tail.
            /// </summary>
            public CacheEntry Previous, Next;
        }

        /// <summary>
        /// Default 2; see ScavengingPriority for the allowed range.
        /// </summary>
        protected int priority = 2;
    }

    /// <summary>
    /// Implements a least-recently-used (LRU) scavenging policy. Every entry, every ScavengingPriority-th time
    /// the scavenger runs, is considered for scavenging. The least recently used of these are removed.
    /// </summary>
    [Serializable]
    class LruScavengerPolicy : FifoScavengerPolicy
    {
        /// <summary>
        /// Will re-arrange the entries so that the most-recently-used one is at the tail. Also
        /// notifies associated value policies.
        /// </summary>
        internal override void Accessed(CacheEntry entry)
        {
            // call super
            base.Accessed(entry);

            // remove entry and add it again (moving it to tail)
            Unlink(entry);
            // Unlink must come first, because Link replaces the tag and would leave old neighbours
            // pointing here. The entry must already be registered. Afterwards it is the tail, so
            // it is scavenged last.
            Link(entry);
        }
    }
}
