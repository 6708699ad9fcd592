using System;
using Caching;
using AldaTec.Common.Caching;

namespace AldaTec.Common.Caching
{
    /// <summary>
    /// This class creates different flavors of cache.
    /// </summary>
    public class CacheFactory
    {
        // This class can't be instantiated
        private CacheFactory() {}

        /// <summary>
        /// Creates a in-memory cache containing <see cref="ICacheValue"/> objects.
        /// </summary>
        /// <param name="name">The name of the cache.</param>
        /// <param name="maxItemCount">The maximum number of items before an immediate scavenge will occur.</param>
        /// <param name="scavengeImmediatelyItemCount">The number of items that the scavenger should attempt to reduce the cache size by when the scavenge interval expires.</param>
        /// <param name="maintenanceInterval">How often the scavenger should trigger.</param>
        /// <param name="scavengerPolicy">The policy to use when scavenging the cache.</param>
        /// <param name="valuePolicies">An list of default policies to associate with each item when its added to the cache.</param>
        /// <returns>The new cache instance.</returns>
        public static IMemoryCache CreateMemoryCache(
             string name
            ,int maxItemCount
            ,int scavengeImmediatelyItemCount
            ,TimeSpan maintenanceInterval
            ,ICacheScavengerPolicy scavengerPolicy
            ,params ICacheValuePolicy[] valuePolicies
            )
        {
            // This overload configures the cache but does not call Init on it, whereas
            // CreateMemoryTimedCache does.
            MemoryCache impl = new MemoryCache(name);
            impl.ScavengerPolicy = scavengerPolicy;
            impl.ScavengingInterval = maintenanceInterval;
            // With no policies passed, params yields an empty array rather than null.
            impl.SetDefaultValuePolicies( valuePolicies );
            impl.MaxItemCount = maxItemCount;
            impl.ScavengeImmediatelyItemCount = scavengeImmediatelyItemCount;
            return impl;
        }

        /// <summary>
        /// Creates a in-memory cache.  Caches created with this method know how to scavenge themsleves, but the policy must
        /// be set by another source before it will do so effeectively.  Any existing cache can become capable of scavenging.
        /// </summary>
        /// <param name="name">The name of the cache.</param>
        /// <returns>The new cache instance.</returns>
        public static IMemoryCache CreateMemoryCache(string name)
        {
            // No scavenger policy, interval, limits or default policies are set here, so until
            // they are assigned the cache has nothing to scavenge by.
            MemoryCache impl = new MemoryCache(name);
            return impl;
        }

        /// <summary>
        /// Creates a disk backed cache containing <see cref="ICacheValue"/> objects.
        /// </summary>
        /// <param name="name">The name of the cache.</param>
        /// <param name="dirName">The name of the directory in which to store the cache.</param>
        /// <param name="attemptUnpersist">If true, the cache will load all items that are not expired into the memory.</param>
        /// <param name="maxItemCount">The maximum number of items before an immediate scavenge should be triggered.</param>
        /// <param name="scavengeImmediatelyItemCount">The number of items that the scavenge will attempt to discard when a scavenge trigger occurs.</param>
        /// <param name="maxDiskSpaceUsed">The maximum disk space used before an immediate scavenge should be triggered.</param>
        /// <param name="scavengingInterval">The interval at which scavenging should occur.</param>
        /// <param name="scavengerPolicy">The policy to use when scavenging the cache.</param>
        /// <param name="valuePolicies">The default policies to associate with each cache value when it is added to the cache.</param>
        /// <returns>The new cache instance.</returns>
        public static IDiskCache CreateDiskCache(
             string name
            ,string dirName
            ,bool attemptUnpersist
            ,int maxItemCount
            ,int scavengeImmediatelyItemCount
            ,long maxDiskSpaceUsed
            ,TimeSpan scavengingInterval
            ,ICacheScavengerPolicy scavengerPolicy
            ,params ICacheValuePolicy[] valuePolicies)
        {
            // Takes the same settings as the memory overload, plus MaxDiskSpaceUsed. Init is not
            // called here either.
            DiskCache impl = new DiskCache(name, dirName, attemptUnpersist);
            impl.ScavengerPolicy = scavengerPolicy;
            impl.ScavengingInterval = scavengingInterval;
            impl.SetDefaultValuePolicies( valuePolicies );
            impl.MaxItemCount = maxItemCount;
            impl.ScavengeImmediatelyItemCount = scavengeImmediatelyItemCount;
            impl.MaxDiskSpaceUsed = maxDiskSpaceUsed;
            return impl;
        }

        /// <summary>
        /// Creates a disk backed cache.  Cache created with this method know how to scavenge themselves, but the policy must
        /// be set post creation before it will do so effectively.  Any existing cache can thereby become capable of doing so.
        /// </summary>
        /// <param name="name">The name of the cache.</param>
        /// <param name="dirName">The name of the directory where the cache will be stored on disk.</param>
        /// <param name="attemptUnpersist">If true, the cache will load all items that are not expired into the memory.</param>
        /// <returns>The new cache instance.</returns>
        public static IDiskCache CreateDiskCache(string name, string dirName, bool attemptUnpersist)
        {
            // attemptUnpersist is the only behaviour chosen at creation. Scavenging settings must
            // be assigned afterwards.
            DiskCache impl = new DiskCache(name, dirName, attemptUnpersist);
            return impl;
        }

        /// <summary>
        /// Creates a layered set of caches so that they act as one.  This method always returns the head of the 
        /// cache list.
        /// </summary>
        /// <param name="caches">An array of caches to layer as one.</param>
        /// <returns>The head of the cache list containing all caches as one.</returns>
        public static IScavengedCache CreateLayeredCache(params IScavengedCache[] caches)
        {
            // we only need to walk the first cache's default policies, since all of them should have the same policies
            ICacheValuePolicy[] valuePolicies = caches[0].DefaultValuePolicies;
            
            // first lay all caches out in a chain
            for (int i = 0; i < caches.Length - 1; i++)
            {
                // Links each cache to the one after it. For A, B, C this sets A to B and B to C.
                // Because the loop stops one short, the last cache keeps whatever successor it
                // already had. Every element must derive from ScavengedCache, or the cast throws
                // InvalidCastException.
                ScavengedCache cache = (ScavengedCache)caches[i];
                ScavengedCache successor = (i == caches.Length -1) ? 
                    null : (ScavengedCache) caches[i + 1];
                cache.SetNextCache(successor);
            }

            // Only the head of the chain really needs to have the policies set.  The main reason for doing this is for
            // side effects: if the cache has had external scavenging added to it then its default policies will register the
            // cache with the external scavenger, and that needs to go away for the cache to be destroyed.
            ScavengedCache head = (ScavengedCache)caches[0];
            // The head's current policy array is passed back unchanged, so only the side effects
            // of setting it matter. With a single cache the loop above does nothing and only this
            // step runs. An empty array has already failed when caches[0] was read.
            head.SetDefaultValuePolicies( head.DefaultValuePolicies );
            // Callers must use the returned head; the other caches are reached only through the
            // chain.
            return caches[0];
        }

        /// <summary>
        /// Creates a memory cache that is suitable for use as a cache with a sensible scavenger and removes items based on how recently the last
        /// get has been called on them.  The caveat is that this cache triggers scavenges on gets, which will result in slower performance than
        /// one which does not.  Caches created by this factory method should be considered safe for use as remote cache indexes and other critical
        /// in-memory caches.
        /// </summary>
        /// <param name="name">The name of the cache to create.</param>
        /// <param name="ttl">The value to use when determining how long an item should stay in the cache.</param>
        /// <returns>A memory cache ready for use, which will accurately remove based on how recently it was used.</returns>
        /// <remarks>The result of this method is always a cache ready for use.  It has the default absolute timeout policy default applied to it.</remarks>
        public static IMemoryCache CreateMemoryTimedCache(string name, TimeSpan ttl)
        {
            // Built from the bare overload, so every setting comes from this method and none come
            // from defaults in the parameterised overload.
            IMemoryCache cache = CacheFactory.CreateMemoryCache(name);

            // fifo has a lower overhead and slightly less accuracy than LRU.  Either one
            // is a fine choice.
            IFIFOCacheScavengerPolicy policy = CacheFactory.CreateFIFOScavengerPolicy();

            // Make sure that the FIFO knows to check for invalid items first.  
            // This allows us to have a simple set of policies and not pay for what we don't need.
            policy.AlwaysScavengeInvalidEntries = true;
            // The interval set next is a quarter of ttl with a 100 ms floor. A 10 s ttl gives 2.5
            // s; a 200 ms ttl gives 50 ms, which is raised to 100 ms. A zero or negative ttl also
            // ends up at 100 ms.
            cache.ScavengerPolicy = policy;

            // this means that the coarsest granularity that an item will stay in the cache longer than its ttl is 25%
            
            // Choice of max(maxttl/4, 100 ms) arose from the following observations:
            //     The way in which the absolute expiration policy works means that setting 
            //     the coarseness to some practical small value means fewer scavenge triggers
            //     on gets for the cache, and less scavenge passes overall.
            cache.ScavengingInterval = new TimeSpan(
                Math.Max(ttl.Ticks / 4, new TimeSpan(0, 0, 0, 0, 100).Ticks)
                );
            
            
            // Items added without their own policies get an absolute expiration equal to the same
            // ttl used for the interval above.
            ICacheValuePolicy[] valuePolicies = { CacheFactory.CreateAbsoluteExpirationValuePolicy(ttl) };
            ((IScavengedCache)cache).SetDefaultValuePolicies(valuePolicies);
            // Init runs only after the policy, interval and default policies are all in place, so
            // the cache starts with its final configuration.
            cache.Init();
            return cache;
        }

        /// <summary>
        /// Creates a FIFO scavenging policy for a cache.
        /// </summary>
        /// <returns>The new policy instance.</returns>
        public static IFIFOCacheScavengerPolicy CreateFIFOScavengerPolicy()
        {
            FifoScavengerPolicy impl = new FifoScavengerPolicy();
            return impl;
        }

        /// <summary>
        /// Creates an LRU scavenging policy for a cache.
        /// </summary>
        /// <returns>The new policy instance.</returns>
        public static IFIFOCacheScavengerPolicy CreateLRUScavengerPolicy()
        {
            // The LRU policy is returned through the same interface type as the FIFO policy, so
            // callers configure both the same way.
            LruScavengerPolicy impl = new LruScavengerPolicy();
            return impl;
        }

        /// <summary>
        /// Creates an absolute expiration policy.
        /// </summary>
        /// <param name="duration">The duration that a value should stay in the cache before expiring.</param>
        public static ICacheValuePolicy CreateAbsoluteExpirationValuePolicy(TimeSpan duration)
        {
            ICacheValuePolicy policy = new TimeoutCachePolicy(duration);
            return policy;            
        }

        /// <summary>
        /// Creates a file dependency cache value policy.
        /// </summary>
        /// <param name="filename">The name of the file whose existance is to be tested.</param>
        /// <returns>A new policy instance.</returns>
        public static ICacheValuePolicy CreateFileDependencyCacheValuePolicy(string filename)
        {
            return new FileDependencyPolicy(filename);
        }

        /// <summary>
        /// Creates a file dependency cache value policy that is not specific to any particular filename. This means that you can
        /// create an instance of this policy and use it for items whose dependencies could fall on many different files (like
        /// physical store directory cache).
        /// </summary>
        /// <returns>A new policy instance.</returns>
        public static ICacheValuePolicy CreateFileDependencyCacheValuePolicy() 
        {
            return new FileDependencyPolicy();
        }
    }
}
