using System;
using System.IO;
using System.Linq;
using AldaTec.Diagnostics;
using Xunit;

namespace AldaTec.Tests.Common
{
    /// <summary>
    /// LogManager is configured once per process; every test that configures it belongs to this
    /// collection, so that no two run at the same time.
    /// </summary>
    [CollectionDefinition("LogManager")]
    public class LogManagerCollection
    {
    }

    [Collection("LogManager")]
    public class LoggingTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "aldatec-logging-" + Guid.NewGuid().ToString("N"));

        public LoggingTests()
        {
            Directory.CreateDirectory(folder);
            LogManager.ShutDown();
        }

        public void Dispose()
        {
            LogManager.ShutDown();
            Directory.Delete(folder, true);
        }

        private static string[] Lines(LogMemoryAppender memory)
        {
            return Enumerable.Range(0, memory.Count).Select(i => memory[i]).Where(l => l.Contains("|Tests.Source|")).ToArray();
        }

        [Fact]
        public void LogManagerWritesFormattedEntriesToMemoryAndFileWithLevelFilter()
        {
            string logFile = Path.Combine(folder, "test.log");
            var config = new LogConfiguration();
            var memory = new LogMemoryAppender("memory", new PatternFormatter("%-6:level|%source|%message"));
            var file = new LogFileAppender("file", new PatternFormatter("%level %source %message"), logFile);
            config.Appenders.Add(memory);
            // Written out only when the buffer flushes: the interval is long, so on ShutDown.
            config.Appenders.Add(new BufferedLogAppender(file, 100, 600000));
            LogManager.Configure(config);

            ILog log = LogManager.GetLogger("Tests.Source");
            Assert.True(log.IsInfoEnabled);
            LogManager.SetLogLevel("file", LogLevel.Warn, LogLevel.Fatal);
            log.Info("info {0}", 1);
            log.Error("error {0}", 2);

            // The memory appender keeps every entry handed to it (it has no level check, like the
            // trace appender); the file appender drops those below its minimum level.
            // (Other code running meanwhile logs too: only this logger's entries are looked at.)
            Assert.Equal(new[] { "  Info|Tests.Source|info 1", " Error|Tests.Source|error 2" }, Lines(memory));
            Assert.False(File.Exists(logFile));

            // Both appenders at Warn: the combined range of the loggers follows.
            LogManager.SetLogLevel("memory", LogLevel.Warn, LogLevel.Fatal);
            Assert.False(log.IsInfoEnabled);
            Assert.True(log.IsWarnEnabled);

            LogManager.ShutDown();
            Assert.Equal(new[] { "Error Tests.Source error 2" }, File.ReadAllLines(logFile).Where(l => l.Contains(" Tests.Source ")));
            Assert.False(LogManager.IsConfigured);
        }
    }
}
