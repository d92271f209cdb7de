/*
 * Tags the logger's context metadata with a request id before each request is sent. It reuses the
 * first X-REQUEST-ID header value when one is present and otherwise uses a new GUID.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace NationalInstruments.SystemLink.Logging.Handler
{
    public class RequestIdLoggingHandler : DelegatingHandler
    {
        private const string RequestIdKey = "requestId";
        private const string RequestIdHeader = "X-REQUEST-ID";

        private ILogger _logger;

        /// <summary>
        /// No inner handler is passed to the base here, so InnerHandler has to be assigned before
        /// the first send.
        /// </summary>
        public RequestIdLoggingHandler(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            // our http client will pass on an existing request id header if one exists
            string requestId = Guid.NewGuid().ToString();
            if (request.Headers.TryGetValues(RequestIdHeader, out var headerVals) && headerVals.Any())
            {
                requestId = headerVals.First();
            }
            // Whether the id reaches later log entries depends on the logger's metadata store; the
            // no-op store discards it.
            _logger.AddMetadata(RequestIdKey, requestId);   
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
