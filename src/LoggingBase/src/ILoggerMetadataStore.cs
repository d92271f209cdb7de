/*
 * Contract for the context key-value store whose snapshot the logger copies into each entry.
 */
using System.Collections.Generic;

namespace NationalInstruments.SystemLink.Logging
{
    public interface ILoggerMetadataStore
    {
        IReadOnlyDictionary<string, object> Get();
        void Set(string key, object value);
    }
}
