/*
 * Times each outgoing request through the inner handler and records the elapsed time as a metric,
 * with the request's method, path and query as dimensions. The metric name joins a fixed prefix to
 * the name given at construction, so separate clients produce separate metrics.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace NationalInstruments.SystemLink.Logging.Handler
{
    public class HttpClientLoggingHandler : DelegatingHandler
    {
        private readonly string _name;
        private readonly ILogger _logger;

        public HttpClientLoggingHandler(string name, ILogger logger, HttpMessageHandler innerHandler) : base(innerHandler)
        {
            // An empty name is rejected as well as null, and both cases throw
            // ArgumentNullException.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            _name = name;
            _logger = logger;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            stopWatch.Stop();

            var meta = new
            {
                method = request.Method.ToString(),
                path = request.RequestUri.AbsolutePath,
                query = request.RequestUri.Query,
            };

            // For a name of "assets" the metric is "ResponseTime-http-assets"; ElapsedMilliseconds
            // is a long, so the long overload of LogMetric is used.
            _logger.LogMetric("ResponseTime-http-" + this._name, stopWatch.ElapsedMilliseconds, meta);
            return response;
        }
    }
}
