/*
 * Hands out one shared Info-level logger per factory instance, created on first use, whose
 * metadata store discards all added metadata.
 */
using System;

namespace NationalInstruments.SystemLink.Logging
{
    public class DefaultLoggerFactory : ILoggerFactory
    {
        private readonly Lazy<ILogger> _lazyLogger = new Lazy<ILogger>(() => new Logger(new LoggerOptionsBuilder().WithLogLevel(LogLevel.Info).WithNoMetadataStore().Build()));

        public ILogger Create()
        {
            return _lazyLogger.Value;
        }
    }
}
