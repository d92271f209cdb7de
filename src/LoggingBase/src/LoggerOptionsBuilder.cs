/*
 * Fluent builder for logger options that starts at Info level with a store that discards metadata.
 * Each With call replaces the previous choice and returns the same builder. Repeated Build calls
 * share the same store instance.
 */
using System;

namespace NationalInstruments.SystemLink.Logging
{
    public class LoggerOptionsBuilder
    {
        private LogLevel _logLevel = LogLevel.Info;
        private ILoggerMetadataStore _metadataStore = new NoLoggerMetadataStore();

        public LoggerOptionsBuilder WithLogLevel(LogLevel logLevel)
        {
            _logLevel = logLevel;
            return this;
        }

        public LoggerOptionsBuilder WithMetadataStore(ILoggerMetadataStore metadataStore)
        {
            _metadataStore = metadataStore ?? throw new ArgumentNullException(nameof(metadataStore));
            return this;
        }

        /// <summary>
        /// Each call creates a fresh per-request store and drops any store set earlier.
        /// </summary>
        public LoggerOptionsBuilder WithPerRequestMetadataStore()
        {
            _metadataStore = new PerRequestLoggerMetadataStore();
            return this;
        }
        public LoggerOptionsBuilder WithNoMetadataStore()
        {
            _metadataStore = new NoLoggerMetadataStore();
            return this;
        }
        
        public ILoggerOptions Build()
        {
            return new LoggerOptions(_logLevel, _metadataStore);
        }
    }
}
