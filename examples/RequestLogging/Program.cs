/*
 * Posts each command-line argument after the first as a request body to the URL in the first
 * argument. The request goes through a chain of logging handlers that share one debug-level
 * logger, and that logger keeps per-request metadata.
 */
using System.Net.Http;
using System.Threading.Tasks;
using NationalInstruments.SystemLink.Logging;
using NationalInstruments.SystemLink.Logging.Handler;

namespace RequestLogging
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            // Debug level lets entries below info through. The per-request store keeps metadata
            // added during a request apart from other async flows.
            var logger = new Logger(new LoggerOptionsBuilder().WithLogLevel(LogLevel.Debug).WithPerRequestMetadataStore().Build());
            var handler = new RequestIdLoggingHandler(logger)
            {
                InnerHandler = new RequestLoggingHandler(logger)
                {
                    InnerHandler = new HttpClientLoggingHandler("example", logger,
                        new FullRequestLoggingHandler(logger, new HttpClientHandler()))
                }
            };

            using (var client = new HttpClient(handler))
            {
                // Starts at 1 because args[0] is the URL, so with fewer than two arguments nothing
                // is sent. Each response is disposed as soon as it arrives.
                for (int i = 1; i < args.Length; i++)
                {
                    (await client.PostAsync(args[0], new StringContent(args[i])).ConfigureAwait(false)).Dispose();
                }
            }

            // Disposing the logger flushes its queue of pending entries, so lines logged during
            // the last request are written before the program exits.
            logger.Dispose();
        }
    }
}
