/*
 * Sends one request at a time through the four logging handlers to a stub responder and checks the
 * JSON lines captured from standard output. Send builds a fresh logger and handler chain for each
 * call, disposes the logger so its queue is flushed, then returns the parsed lines. Post and
 * AssertRequest pair up: one builds a fixed POST to /orders?id=7, and the other checks the method,
 * path and query fields the handlers record. The tests cover the request id, the begin and end
 * entries, the response-time metric and the body line written only at debug.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.SystemLink.Logging.Handler;
using Xunit;

namespace NationalInstruments.SystemLink.Logging.Tests
{
    public class HandlerTests
    {
        // The innermost handler: answers every request without using the network.
        private class Responder : HttpMessageHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // The distinctive Accepted status lets the EndRequest test prove the status it
                // finds came from this response.
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.Accepted));
            }
        }

        // Sends the request through the four handlers, chained as the README's example chains them,
        // and returns the lines that a logger of the given level wrote.
        private static async Task<List<JsonElement>> Send(LogLevel logLevel, HttpRequestMessage request)
        {
            // The capture is opened before the logger exists and is read only after the logger is
            // disposed, so every entry lands in it.
            using (var console = new ConsoleCapture())
            {
                var logger = new Logger(new LoggerOptionsBuilder().WithLogLevel(logLevel).WithPerRequestMetadataStore().Build());
                var handler = new RequestIdLoggingHandler(logger)
                {
                    InnerHandler = new RequestLoggingHandler(logger)
                    {
                        InnerHandler = new HttpClientLoggingHandler("test", logger,
                            new FullRequestLoggingHandler(logger, new Responder()))
                    }
                };
                using (var invoker = new HttpMessageInvoker(handler))
                {
                    (await invoker.SendAsync(request, CancellationToken.None)).Dispose();
                }
                // Without this Dispose, entries still queued would be missing from console.Out.
                logger.Dispose();
                return console.Out;
            }
        }

        private static HttpRequestMessage Post(string body)
        {
            // The URL carries a query so AssertRequest can check that the path and query are
            // logged as separate fields.
            return new HttpRequestMessage(HttpMethod.Post, "http://localhost/orders?id=7") { Content = new StringContent(body) };
        }

        private static void AssertRequest(JsonElement request)
        {
            Assert.Equal("POST", request.GetProperty("method").GetString());
            Assert.Equal("/orders", request.GetProperty("path").GetString());
            Assert.Equal("?id=7", request.GetProperty("query").GetString());
        }

        [Fact]
        public async Task RequestId_FromHeaderOrNewGuid()
        {
            var withHeader = Post("body");
            withHeader.Headers.Add("X-REQUEST-ID", "abc-123");
            var lines = await Send(LogLevel.Debug, withHeader);
            // At debug this chain writes four lines for one request, and every one of them carries
            // the id taken from the header.
            Assert.Equal(4, lines.Count);
            Assert.All(lines, l => Assert.Equal("abc-123", l.GetProperty("requestId").GetString()));

            lines = await Send(LogLevel.Debug, Post("body"));
            // Without the header, the lines of one request still share a single id, and
            // Assert.Single plus Guid.TryParse check that it is a generated GUID.
            var requestIds = lines.Select(l => l.GetProperty("requestId").GetString()).Distinct();
            Assert.True(Guid.TryParse(Assert.Single(requestIds), out _));
        }

        [Fact]
        public async Task RequestLogging_BeginAndEndRequest()
        {
            // At info the debug body line is dropped, so the first and last lines are the begin
            // and end entries.
            var lines = await Send(LogLevel.Info, Post("body"));
            var begin = lines.First();
            var end = lines.Last();
            Assert.Equal("BeginRequest", begin.GetProperty("message").GetString());
            Assert.Equal("info", begin.GetProperty("level").GetString());
            AssertRequest(begin.GetProperty("request"));
            Assert.Equal("info", end.GetProperty("level").GetString());
            Assert.Equal("EndRequest", end.GetProperty("message").GetString());
            AssertRequest(end.GetProperty("request"));
            // The status is written as the enum name rather than the number, and the duration is
            // not negative.
            Assert.Equal("Accepted", end.GetProperty("request").GetProperty("status").GetString());
            Assert.True(end.GetProperty("request").GetProperty("duration").GetInt64() >= 0);
        }

        [Fact]
        public async Task HttpClientLogging_ResponseTimeMetric()
        {
            var lines = await Send(LogLevel.Info, Post("body"));
            // Only the metric line has a "type" field, and Single fails if zero or several lines
            // have one.
            var metric = lines.Single(l => l.TryGetProperty("type", out _));
            // The metric name ends in "test", the name Send passes to HttpClientLoggingHandler.
            Assert.Equal("ResponseTime-http-test", metric.GetProperty("name").GetString());
            Assert.Equal("Metric", metric.GetProperty("type").GetString());
            Assert.True(metric.GetProperty("value").GetInt64() >= 0);
            // Unlike the begin and end entries, the metric has the request fields at its top
            // level, not under "request".
            AssertRequest(metric);
        }

        [Fact]
        public async Task FullRequestLogging_BodyAtDebugOnly()
        {
            var lines = await Send(LogLevel.Debug, Post("the body"));
            // At debug the body line is the only debug-level one, and its message is the request
            // body text.
            var body = lines.Single(l => l.TryGetProperty("level", out var level) && level.GetString() == "debug");
            Assert.Equal("the body", body.GetProperty("message").GetString());
            AssertRequest(body);

            // At info no line carries the body text as its message.
            lines = await Send(LogLevel.Info, Post("the body"));
            Assert.DoesNotContain(lines, l => l.TryGetProperty("message", out var message) && message.GetString() == "the body");
        }
    }
}
