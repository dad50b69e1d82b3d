/*
 * Each method stamps the text with a level label and the UTC time, then passes it to the shared
 * Logger at the matching level.
 */
using NLog;
using AlsaLio.Gecko.Infrastructure.NLog.Interfaces;
using System;

namespace AlsaLio.Gecko.Infrastructure.NLog
{
    public class LoggerService : ILoggerService
    {
        /// <summary>
        /// Filled by the constructor; the public setter lets another logger replace it.
        /// </summary>
        public ILogger Logger { get; set; }

        public LoggerService()
        {
            Logger = LogManager.GetCurrentClassLogger();
        }
        public void Fatal(string message)
        {
            // The time is formatted by the current culture.
            Logger.Fatal("Fatal log: " + DateTime.UtcNow + ": " + message);
        }

        public void Error(string message)
        {
            Logger.Error("Error log: " + DateTime.UtcNow + ": " + message);
        }

        public void Warn(string message)
        {
            Logger.Warn("Warning log: " + DateTime.UtcNow + ": " + message);
        }

        public void Info(string message)
        {
            Logger.Info("Info log: " + DateTime.UtcNow + ": " + message);
        }
    }
}
