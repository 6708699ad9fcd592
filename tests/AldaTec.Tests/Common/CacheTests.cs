/*
 * Tests the caching library through CacheFactory: memory caches that drop entries by expiration,
 * by a changed file or by FIFO scavenging past a count, and disk and layered memory-over-disk
 * caches whose entries a fresh instance on the same folder still finds. Each test instance makes
 * its own temporary folder in the constructor and deletes it in Dispose. Expiration and scavenging
 * run on a timer, so removals are checked by polling through Eventually rather than at once.
 */
using System;
using System.IO;
using System.Threading;
using AldaTec.Common.Caching;
using Xunit;

namespace AldaTec.Tests.Common
{
    public class CacheTests : IDisposable
    {
        /// <summary>
        /// A new Guid in "N" form per instance keeps the folders of different tests apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "aldatec-cache-" + Guid.NewGuid().ToString("N"));

        public CacheTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The recursive delete also removes whatever the disk caches wrote below the folder.
            Directory.Delete(folder, true);
        }

        /// <summary>Waits up to 10 seconds for the condition (the scavenger runs on a timer).</summary>
        private static bool Eventually(Func<bool> condition)
        {
            // DateTime.Now is read once for the deadline and again on each pass.
            DateTime end = DateTime.Now.AddSeconds(10);
            // A condition already true on the first check returns true without sleeping.
            while (!condition())
            {
                // After 10 seconds the poll gives up with false, so the Assert.True around it
                // fails instead of hanging.
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        [Fact]
        public void MemoryCacheExpiresEntriesByAbsoluteExpiration()
        {
            // As the platform sets up its application cache: default absolute expiration, timed scavenger.
            using (IMemoryCache cache = CacheFactory.CreateMemoryTimedCache("timed", TimeSpan.FromMilliseconds(400)))
            {
                // Three ways to expire: the cache's own 400 ms default, an explicit 10-minute
                // absolute policy, and the TimeSpan overload at 200 ms.
                cache.Put("default", "expires with the cache's default policy");
                cache.Put("long", "kept", CacheFactory.CreateAbsoluteExpirationValuePolicy(TimeSpan.FromMinutes(10)));
                cache.Put("short", "expires", TimeSpan.FromMilliseconds(200));

                Assert.Equal("kept", cache.Get("long"));
                Assert.Equal("expires", cache["short"]);
                Assert.True(cache.Contains("default"));

                // Both short-lived entries must go: "short" after 200 ms, "default" after the
                // cache's 400 ms.
                Assert.True(Eventually(() => cache.Get("short") == null && cache.Get("default") == null));
                Assert.Equal("kept", cache.Get("long"));
                // A Count of 1 shows only "long" is still held.
                Assert.Equal(1, cache.Count);
            }
        }

        [Fact]
        public void MemoryCacheDropsEntryWhenItsFileChanges()
        {
            string file = Path.Combine(folder, "depends.txt");
            File.WriteAllText(file, "first");
            // The limits 100 and 150 are far above the two entries stored, so only the file change
            // can remove "content".
            using (IMemoryCache cache = CacheFactory.CreateMemoryCache("files", 100, 150, TimeSpan.FromMilliseconds(100), CacheFactory.CreateFIFOScavengerPolicy()))
            {
                cache.Init();
                cache.Put("content", "first", CacheFactory.CreateFileDependencyCacheValuePolicy(file));
                cache.Put("other", "stays");
                // 300 ms spans several 100 ms timer ticks, and "content" must still be there
                // afterwards: an unchanged file does not evict it.
                Thread.Sleep(300);
                Assert.Equal("first", cache.Get("content"));

                File.WriteAllText(file, "second");

                // Rewriting the file is what the dependency policy reacts to, on a later tick.
                Assert.True(Eventually(() => cache.Get("content") == null));
                // "other" has no file policy and stays.
                Assert.Equal("stays", cache.Get("other"));
            }
        }

        [Fact]
        public void MemoryCacheScavengesOldestEntriesPastMaxItemCount()
        {
            // MaxItemCount 10 and ScavengeImmediatelyItemCount 15 against 30 puts of int keys 0 to
            // 29.
            using (IMemoryCache cache = CacheFactory.CreateMemoryCache("bounded", 10, 15, TimeSpan.FromMilliseconds(100), CacheFactory.CreateFIFOScavengerPolicy()))
            {
                cache.Init();
                for (int i = 0; i < 30; i++)
                {
                    cache.Put(i, "item " + i);
                    // Reaching ScavengeImmediatelyItemCount scavenges at once, before the put.
                    Assert.True(cache.Count <= 15);
                }

                // The timer brings the cache down to MaxItemCount, oldest entries first.
                Assert.True(Eventually(() => cache.Count <= 10));
                // FIFO trace: with at most 10 left, the survivors can only be among the newest
                // keys 20 to 29, so key 0 and key 19 are gone and 29 remains.
                Assert.Null(cache.Get(0));
                Assert.Null(cache.Get(19));
                Assert.Equal("item 29", cache.Get(29));
            }
        }

        [Fact]
        public void DiskCacheEntryIsFoundByNewInstanceOnSameFolder()
        {
            string dir = Path.Combine(folder, "disk");
            using (IDiskCache cache = CacheFactory.CreateDiskCache("disk", dir, true, 100, 150, long.MaxValue, TimeSpan.Zero, CacheFactory.CreateFIFOScavengerPolicy()))
            {
                cache.Init();
                cache.Put("report", new[] { 1, 2, 3 });
                // DiskSpaceUsed is already above zero after one Put.
                Assert.True(cache.DiskSpaceUsed > 0);
                cache.Persist();
            }

            // Same name, folder and arguments as the first instance, so this one opens the files
            // the first one left.
            using (IDiskCache cache = CacheFactory.CreateDiskCache("disk", dir, true, 100, 150, long.MaxValue, TimeSpan.Zero, CacheFactory.CreateFIFOScavengerPolicy()))
            {
                cache.Init();
                // The array written by the first instance comes back as int[] from the second.
                Assert.Equal(new[] { 1, 2, 3 }, (int[])cache.Get("report"));
                // A key never stored gives null, not an exception.
                Assert.Null(cache.Get("absent"));
            }
        }

        [Fact]
        public void LayeredCacheEntryIsFoundThroughNewLayersOnSameFolder()
        {
            string dir = Path.Combine(folder, "layered");
            using (IScavengedCache cache = NewLayeredCache(dir))
            {
                cache.Init();
                cache.Put("settings", "value");
                Assert.Equal("value", cache.Get("settings"));
                // Persisting copies the memory layer's entries down to the disk layer.
                cache.Persist();
            }

            using (IScavengedCache cache = NewLayeredCache(dir))
            {
                cache.Init();
                // Right after Init the layered Count is 0 although the disk layer holds
                // "settings".
                Assert.Equal(0, cache.Count);
                // Found in the disk layer and promoted to the memory layer.
                Assert.Equal("value", cache.Get("settings"));
                Assert.Equal(1, cache.Count);
            }
        }

        [Fact]
        public void LayeredCacheKeepsFileDependencyOfEntryCopiedDown()
        {
            string file = Path.Combine(folder, "depends.txt");
            File.WriteAllText(file, "first");
            // The lower layer is kept in a variable so the test can read it directly; it has a 100
            // ms timer to notice the file change.
            IMemoryCache lower = CacheFactory.CreateMemoryCache("lower", 100, 150, TimeSpan.FromMilliseconds(100), CacheFactory.CreateFIFOScavengerPolicy());
            using (IScavengedCache cache = CacheFactory.CreateLayeredCache(CacheFactory.CreateMemoryCache("upper", 100, 150, TimeSpan.Zero, CacheFactory.CreateFIFOScavengerPolicy()), lower))
            {
                cache.Init();
                // Set before the Put, so the flag is in force when Persist copies the entry down.
                cache.ReinitializeValuePoliciesOnPromotionAndDemotion = true;
                cache.Put("report", new[] { 1, 2, 3 }, CacheFactory.CreateFileDependencyCacheValuePolicy(file));
                cache.Persist();
                Assert.Equal(new[] { 1, 2, 3 }, (int[])lower.Get("report"));

                File.WriteAllText(file, "second");
                // The entry vanishes from the lower layer itself after the file is rewritten, so
                // the file dependency went along with the copy.
                Assert.True(Eventually(() => lower.Get("report") == null));
            }
        }

        /// <summary>
        /// Both layered tests build identical layers over dir, so the second instance's disk layer
        /// reads the first one's files while its memory layer starts empty.
        /// </summary>
        private static IScavengedCache NewLayeredCache(string dir)
        {
            IMemoryCache memory = CacheFactory.CreateMemoryCache("memory", 100, 150, TimeSpan.Zero, CacheFactory.CreateFIFOScavengerPolicy());
            IDiskCache disk = CacheFactory.CreateDiskCache("disk", dir, true, 100, 150, long.MaxValue, TimeSpan.Zero, CacheFactory.CreateFIFOScavengerPolicy());
            return CacheFactory.CreateLayeredCache(memory, disk);
        }
    }
}
