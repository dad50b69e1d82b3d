/*
 * LoggerService passes each level's text, with its label, to NLog at that level.
 */
using System.Linq;
using AlsaLio.Gecko.Infrastructure.NLog.Interfaces;
using AlsaLio.Gecko.IoC;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace AlsaLio.Gecko.Tests
{
    /// <summary>
    /// Captures every NLog level in memory, resolves the logger, logs once per level and checks the
    /// captured lines in call order.
    /// </summary>
    public class LoggerServiceTests
    {
        [Fact]
        public void LogsEachLevelWithItsLabel()
        {
            // The pipe separates NLog's level name from the service's own label.
            var target = new MemoryTarget { Layout = "${level}|${message}" };
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(target);
            // Set before logging so the calls below reach the memory target.
            LogManager.Configuration = config;
            ILoggerService logger = ContainerManager.Resolve<ILoggerService>();

            logger.Fatal("text one");
            logger.Error("text two");
            logger.Warn("text three");
            logger.Info("text four");

            // Filtering on "text " keeps only this test's messages.
            string[] logs = target.Logs.Where(l => l.Contains("text ")).ToArray();
            Assert.Equal(4, logs.Length);
            Assert.Matches(@"^Fatal\|Fatal log: .+: text one$", logs[0]);
            Assert.Matches(@"^Error\|Error log: .+: text two$", logs[1]);
            // NLog names this level Warn, while the service's label reads Warning log.
            Assert.Matches(@"^Warn\|Warning log: .+: text three$", logs[2]);
            Assert.Matches(@"^Info\|Info log: .+: text four$", logs[3]);
        }
    }
}
