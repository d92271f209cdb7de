/*
 * Immutable record of one log call or metric as it waits for the background writer. A metric keeps
 * its name in Message and its number in Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.SystemLink.Logging
{
    internal class LogEntry
    {
        public DateTime Timestamp { get; }
        public LogLevel LogLevel { get; }
        public string Message { get; }
        public object Value { get; }
        public object Metadata { get; }
        public IReadOnlyDictionary<string, object> ContextMetadata { get; }
        public bool IsMetric { get; }

        public LogEntry(DateTime timestamp, LogLevel logLevel, string message, object value, object metadata, IReadOnlyDictionary<string, object> contextMetadata, bool isMetric)
        {
            Timestamp = timestamp;
            LogLevel = logLevel;
            Message = message;
            Value = value;
            Metadata = metadata;
            // Copies the store's snapshot, so metadata added after this call does not change an
            // entry still waiting in the queue.
            ContextMetadata = contextMetadata.ToDictionary(i => i.Key, i => i.Value);
            IsMetric = isMetric;
        }
    }
}
