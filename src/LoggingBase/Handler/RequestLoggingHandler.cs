/*
 * Writes a BeginRequest info entry before the request goes to the inner handler and an EndRequest
 * info entry after the response comes back, both nested under a request property. The end entry
 * adds the response status code and the time in milliseconds measured around the inner send.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace NationalInstruments.SystemLink.Logging.Handler
{
    public class RequestLoggingHandler : DelegatingHandler
    {

        private ILogger _logger;

        /// <summary>
        /// As with the request-id handler, no inner handler is passed to the base, so InnerHandler
        /// must be set before use.
        /// </summary>
        public RequestLoggingHandler(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            var reqMeta = new
            {
                method = request.Method.ToString(),
                path = request.RequestUri.AbsolutePath,
                query = request.RequestUri.Query,
            };

            _logger.LogInfo("BeginRequest", new
            {
                request = reqMeta
            });
            // Only the inner send is timed, so the duration leaves out the BeginRequest logging
            // call.
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            stopWatch.Stop();
            _logger.LogInfo("EndRequest", new
            {
                request = new
                {
                    method = request.Method.ToString(),
                    path = request.RequestUri.AbsolutePath,
                    query = request.RequestUri.Query,
                    status = response.StatusCode,
                    duration = stopWatch.ElapsedMilliseconds
                }
            });
            return response;
        }
    }
}
