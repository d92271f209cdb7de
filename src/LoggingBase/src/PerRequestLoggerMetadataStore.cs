using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;

namespace NationalInstruments.SystemLink.Logging
{
    public class PerRequestLoggerMetadataStore : ILoggerMetadataStore
    {
        /// <summary>
        /// The dictionary flows into child async calls by reference. Values set in a child are seen
        /// by the parent only if the parent created the dictionary first.
        /// </summary>
        private AsyncLocal<object> _store = new AsyncLocal<object>();

        public IReadOnlyDictionary<string, object> Get()
        {
            return Metadata;
        }

        public void Set(string key, object value)
        {
            Metadata[key] = value;
        }

        // Stores the current state in our context-local variable. We use a thread-safe concurrent dictionary
        // as our underlying store in case there are any other background threads accessing it. The getter
        // initializes the backing store if it has not been set yet.
        private ConcurrentDictionary<string, object> Metadata
        {
            get
            {
                var metadata = _store.Value as ConcurrentDictionary<string, object>;
                if (metadata == null)
                {
                    metadata = new ConcurrentDictionary<string, object>();
                    _store.Value = metadata;
                }
                return metadata;
            }
        }
    }
}
