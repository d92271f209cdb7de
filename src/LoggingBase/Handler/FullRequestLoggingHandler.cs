/*
 * Logs the outgoing request body at debug level, tagged with its method, path and query, and then
 * passes the request unchanged to the inner handler in the DelegatingHandler pipeline.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace NationalInstruments.SystemLink.Logging.Handler
{
    public class FullRequestLoggingHandler : DelegatingHandler
    {

        private ILogger _logger;

        public FullRequestLoggingHandler(ILogger logger, HttpMessageHandler innerHandler) : base(
            innerHandler)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            var meta = new
            {
                method = request.Method.ToString(),
                path = request.RequestUri.AbsolutePath,
                query = request.RequestUri.Query,
            };
            // The body is read fully into a string before the send; a request with no content logs
            // a null message.
            string content = request.Content != null
                ? await request.Content.ReadAsStringAsync().ConfigureAwait(false)
                : null;
            _logger.LogDebug(content, meta);
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
