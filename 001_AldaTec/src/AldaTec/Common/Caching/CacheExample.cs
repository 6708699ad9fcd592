/*
 * Shows three cache setups built through CacheFactory: a memory cache with a FIFO scavenger, a
 * disk cache with an LRU scavenger, and a layered cache that joins a memory cache and a disk
 * cache. Each example sets its options first, calls Init, and only then puts and gets entries.
 * Expiry is observed by sleeping between reads.
 */
namespace AldaTec.Common.Caching
{
    using System;
    using System.IO;

    /// <summary>
    /// Demonstrates the use of memory, disk and layered caches.
    /// </summary>
    public class CacheExample
    {
        public void MemoryCacheExample()
        {
            IMemoryCache mc = CacheFactory.CreateMemoryCache( "mc" );
            IFIFOCacheScavengerPolicy sp = CacheFactory.CreateFIFOScavengerPolicy();
            mc.ScavengerPolicy = sp;
            sp.ScavengingPriority = 100;
            mc.ScavengingInterval = TimeSpan.FromMinutes( 10 );
            mc.MaxItemCount = 1000;
            mc.ScavengeImmediatelyItemCount = 2000;
            mc.ScavengeImmediatelyMargin = 0.2f;
            mc.SetDefaultValuePolicies
                (
                CacheFactory.CreateAbsoluteExpirationValuePolicy( TimeSpan.FromHours( 1 ) ),
                CacheFactory.CreateFileDependencyCacheValuePolicy()
                );

            // Every property and default policy above is assigned before Init, and the disk
            // example keeps the same order.
            mc.Init();

            // Some Test data
            Stream f = File.Create( "life.dat" );
            f.Write( new byte[] { 0x20 }, 0, 1 );
            f.Close();

            // The cached value is the file name itself. This Put passes no policy of its own,
            // unlike the next one, which gives its entry a one-minute absolute expiration.
            mc.Put( "life", "life.dat" );
            mc.Put( "some_bytez", new byte[ 400 ], CacheFactory.CreateAbsoluteExpirationValuePolicy( TimeSpan.FromMinutes( 1 ) ) );

            // Demonstrate file dependency expiration
            string life = (string) mc.Get( "life" );

            // Demonstrate absolute expiration
            object keyTest = mc.Get( "some_bytez" );

            // Delete the file dependency
            File.Delete( "life.dat" );
            System.Threading.Thread.Sleep( 1000 );

            // This should be an expired miss by now
            life = (string) mc.Get( "life" );

            // Counting the one-second pause before it, about 61 seconds have passed since the Put,
            // which is beyond the one-minute expiration given to some_bytez.
            System.Threading.Thread.Sleep( 60000 );

            // And so should this
            object keyTest2 = mc.Get( "some_bytez" );
        }

        public void DiskCacheExample()
        {
            IDiskCache dc = CacheFactory.CreateDiskCache( "dc", @"c:\windows\temp\dc", true );
            dc.ScavengerPolicy = CacheFactory.CreateLRUScavengerPolicy();
            dc.ScavengerPolicy.AlwaysScavengeInvalidEntries = false;
            dc.ScavengingInterval = TimeSpan.FromHours( 24 );
            dc.MaxItemCount = 100000;
            dc.ScavengeImmediatelyItemCount = 120000;
            dc.ScavengeImmediatelyMargin = 0.01f;
            dc.SetDefaultValuePolicies
                (
                CacheFactory.CreateAbsoluteExpirationValuePolicy( TimeSpan.FromHours( 1 ) )
                );
            dc.DeletionJoinMaxTime = 30;

            dc.Init();

            dc.Put( "some_bytez", new byte[ 400 ], CacheFactory.CreateAbsoluteExpirationValuePolicy( TimeSpan.FromMinutes( 1 ) ) );
            dc.Get( "some_bytez" );
            System.Threading.Thread.Sleep( 1000 );

            // The timing is the same as in the memory example: 1000 + 60000 ms puts the second Get
            // past the one-minute expiration of the entry.
            System.Threading.Thread.Sleep( 60000 );
            dc.Get( "some_bytez" );

            dc.Persist();
        }

        public void LayeredCacheExample()
        {
            IScavengedCache mc = CacheFactory.CreateMemoryCache( "upper" );
            IScavengedCache dc = CacheFactory.CreateDiskCache( "lower", @"c:\windows\temp\dc", false );
            IScavengedCache lc = CacheFactory.CreateLayeredCache( mc, dc );
            lc.Init();

            // 10000 keys of 10000 bytes each put about 100 million bytes through the layered
            // cache.
            for ( int i = 0; i < 10000; i++ )
            {
                string key = i.ToString();
                lc.Put( key, new byte[ 10000 ] );
            }

            for ( int i = 0; i < 10000; i++ )
            {
                string key = i.ToString();
                int j = 0;
                // Each key is read five times, which makes 50000 Gets in all.
                while ( j < 5 )
                {
                    lc.Get( key );
                    j++;
                }
            }
        }
   }
}
