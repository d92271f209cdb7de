/*
 * Hands out one shared Info-level logger per factory instance, whose metadata lives in an
 * AsyncLocal-held dictionary that follows the asynchronous flow that set it.
 */
using System;

namespace NationalInstruments.SystemLink.Logging
{
    public class PerRequestLoggerFactory : ILoggerFactory
    {
        private readonly Lazy<ILogger> _lazyLogger = new Lazy<ILogger>(() => new Logger(new LoggerOptionsBuilder().WithLogLevel(LogLevel.Info).WithPerRequestMetadataStore().Build()));

        public ILogger Create()
        {
            return _lazyLogger.Value;
        }
    }
}
