/*
 * Metadata store that ignores every Set and always returns the same empty dictionary, so entries
 * carry no context metadata.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace NationalInstruments.SystemLink.Logging
{
    public class NoLoggerMetadataStore : ILoggerMetadataStore
    {
        private IReadOnlyDictionary<string, object> _metadata = new Dictionary<string, object>();

        public IReadOnlyDictionary<string, object> Get()
        {
            return _metadata;
        }

        public void Set(string key, object value)
        {
            // Do nothing
        }
    }
}
