using AldaTec.Diagnostics;
using Xunit;

namespace AldaTec.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void PatternFormatterFillsInLevelSourceAndMessage()
        {
            var config = new LogConfiguration();
            var memory = new LogMemoryAppender("memory", new PatternFormatter("%level|%source|%message"));
            config.Appenders.Add(memory);
            config.Initialize();
            LogManager.Configure(config);

            ILog log = LogManager.GetLogger("Tests.Source");
            log.Error("kept");

            Assert.Equal(1, memory.Count);
            Assert.Contains("Error|Tests.Source|kept", memory[0]);
        }
    }
}
