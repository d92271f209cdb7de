/*
 * Checks each call against the configured minimum level and turns each accepted call into an entry
 * stamped with UTC time and a snapshot of the store's context metadata. It hands the entry to a
 * per-instance background processor that writes JSON lines to the console. Metrics take the same
 * path as Info entries but are flagged, so the converter writes them differently. Disposing the
 * logger stops that processor.
 */
using System;

namespace NationalInstruments.SystemLink.Logging
{
    public class Logger : ILogger, IDisposable
    {
        private readonly ILoggerOptions _options;
        /// <summary>
        /// Each Logger starts its own output thread through this processor when it is constructed.
        /// </summary>
        private readonly LoggerProcessor _queue = new LoggerProcessor();

        public Logger(ILoggerOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public void LogDebug(string message, object metadata = null)
        {
            WriteLog(LogLevel.Debug, message, null, metadata, false);
        }

        public void LogInfo(string message, object metadata = null)
        {
            WriteLog(LogLevel.Info, message, null, metadata, false);
        }

        public void LogWarning(string message, object metadata = null)
        {
            WriteLog(LogLevel.Warning, message, null, metadata, false);
        }

        public void LogError(string message, object metadata =null)
        {
            WriteLog(LogLevel.Error, message, null, metadata, false);
        }

        public void LogMetric(string name, long value, object dimensions = null)
        {
            // Metrics are always logged at Info level, so a minimum of Warning or Error drops
            // them.
            WriteLog(LogLevel.Info, name, value, dimensions, true);
        }

        public void LogMetric(string name, double value, object dimensions = null)
        {
            WriteLog(LogLevel.Info, name, value, dimensions, true);
        }

        private void WriteLog(LogLevel logLevel, string message, object value, object metadata, bool isMetric)
        {
            if (ShouldWriteLog(logLevel))
            {
                var logEntry = new LogEntry(DateTime.UtcNow, logLevel, message, value, metadata,
                    _options.MetadataStore.Get(), isMetric);
                _queue.Enqueue(logEntry);
            }
        }

        private bool ShouldWriteLog(LogLevel logLevel)
        {
            // With a minimum of Info, Debug (0) is below Info (1) and is dropped, while Info,
            // Warning and Error are kept.
            return logLevel >= _options.LogLevel;
        }

        public void AddMetadata(string key, object value)
        {
            _options.MetadataStore.Set(key, value);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _queue?.Dispose();
            }
        }
    }
}
