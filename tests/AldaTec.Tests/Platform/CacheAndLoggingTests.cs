using System;
using System.IO;
using System.Linq;
using System.Threading;
using AldaTec.Diagnostics;
using AldaTec.Platform;
using AldaTec.Platform.Diagnostics;
using Microsoft.ApplicationServer.Caching;
using Xunit;

namespace AldaTec.Tests.Platform
{
    /// <summary>
    /// The farm's distributed cache (BRIRERELCache on the AppFabric client) and the platform's log entries
    /// written to SharePoint's trace log through the diagnostics service.
    /// </summary>
    [Collection("SharePoint farm")]
    public class CacheAndLoggingTests : IDisposable
    {
        private readonly PlatformFarm farm = new PlatformFarm();

        public void Dispose()
        {
            this.farm.Dispose();
        }

        [Fact]
        public void DistributedCacheStoresVersionsRemovesAndExpiresItems()
        {
            Assert.True(BRIRERELCache.IsDistributedDefaultCacheOnline);
            string key = "platform-test-" + Guid.NewGuid().ToString("N");
            // Get counts its retries in this variable; it has to stay 0 across all the calls
            // below.
            int retries = 0;

            DataCacheItemVersion first = BRIRERELCache.Put(key, "first", TimeSpan.FromMinutes(1));
            DataCacheItemVersion second = BRIRERELCache.Put(key, "second", TimeSpan.FromMinutes(1));
            // Each Put of the same key gives a version that compares greater than the one before.
            Assert.True(second.CompareTo(first) > 0);
            Assert.Equal("second", BRIRERELCache.Get(key, ref retries));

            Assert.True(BRIRERELCache.Remove(key));
            Assert.Null(BRIRERELCache.Get(key, ref retries));
            // Removing a key that is no longer there gives false rather than throwing.
            Assert.False(BRIRERELCache.Remove(key));

            BRIRERELCache.Put(key, "short", TimeSpan.FromMilliseconds(200));
            // The wait is twice the 200 ms lifetime, so the item has expired by the next Get.
            Thread.Sleep(400);
            Assert.Null(BRIRERELCache.Get(key, ref retries));
            Assert.Equal(0, retries);
        }

        [Fact]
        public void LogEntriesGoToTheTraceLogUnderTheirCategoryAboveTheCategoryThreshold()
        {
            BRIRERELDiagnosticsService.Register(this.farm.Farm);
            // Registering a second time must still leave a single service in the farm.
            BRIRERELDiagnosticsService.Register(this.farm.Farm);
            Assert.Single(this.farm.Farm.Services.OfType<BRIRERELDiagnosticsService>());
            Assert.Equal(this.farm.Farm.Services.GetValue<BRIRERELDiagnosticsService>().Id, BRIRERELDiagnosticsService.Local.Id);

            BRIRERELDiagnosticsServiceAppender appender = new BRIRERELDiagnosticsServiceAppender();
            appender.Append(new LogEntry(LogLevel.Info) { Category = "AldaTec.Platform.Test", Message = "platform entry" });
            appender.Append(new LogEntry(LogLevel.Error) { Category = "Some.Other", Message = "other entry" });
            appender.Append(new LogEntry(LogLevel.Debug) { Category = "AldaTec.Platform.Test", Message = "debug entry" });

            string log = string.Join("\n", Directory.GetFiles(BRIRERELDiagnosticsService.Local.LogLocation).Select(File.ReadAllText));
            string[] lines = log.Split('\n');
            // Log lines are tab-separated: the area "SharePoint Products", then a category derived
            // from the entry's category; an Error entry shows its level as "Event Error".
            Assert.Contains(lines, l => l.Contains("SharePoint Products\tPlatform") && l.Contains("platform entry"));
            Assert.Contains(lines, l => l.Contains("SharePoint Products\tOther") && l.Contains("Event Error") && l.Contains("other entry"));
            // A Debug entry is below the threshold, so it must not appear in any log file.
            Assert.DoesNotContain("debug entry", log);
        }
    }
}
