/*
 * Immutable pair of minimum level and metadata store. A null store is rejected because Logger
 * calls the store on every accepted entry and on every AddMetadata.
 */
using System;

namespace NationalInstruments.SystemLink.Logging
{
    internal class LoggerOptions : ILoggerOptions
    {
        public LoggerOptions(LogLevel logLevel, ILoggerMetadataStore metadataStore)
        {
            LogLevel = logLevel;
            MetadataStore = metadataStore ?? throw new ArgumentNullException(nameof(metadataStore));
        }

        public LogLevel LogLevel { get; }
        public ILoggerMetadataStore MetadataStore { get; }
    }
}
