/*
 * Checks the JSON lines Logger writes to the console. The tests cover level filtering, the split
 * between standard output and error, and how metrics and metadata objects become fields. They also
 * cover which metadata store keeps context fields, whether metadata stays apart between async
 * flows, and how the two factories behave. The last test checks that Dispose drains a queue held
 * up by a slow writer. Each test captures the console, logs, disposes the logger to flush it and
 * then parses the lines. Node builds an endless metadata graph, and HeldWriter stalls output until
 * a test releases it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace NationalInstruments.SystemLink.Logging.Tests
{
    public class LoggerTests
    {
        private class Node
        {
            /// <summary>
            /// Next returns the same instance, so walking the graph never ends; the metadata test
            /// checks where serialization stops.
            /// </summary>
            public Node Next => this;
        }

        // Holds every line written to it until the gate opens.
        private class HeldWriter : TextWriter
        {
            private readonly ManualResetEventSlim _gate;
            private readonly TextWriter _inner;

            public HeldWriter(ManualResetEventSlim gate, TextWriter inner)
            {
                _gate = gate;
                _inner = inner;
            }

            public override Encoding Encoding => _inner.Encoding;

            public override void WriteLine(string value)
            {
                // Whichever thread writes the entry blocks here until the gate is set. The line
                // then goes on to the wrapped writer.
                _gate.Wait();
                _inner.WriteLine(value);
            }
        }

        private static string[] Names(JsonElement line)
        {
            // Property names come back in written order, so tests can assert field order as well
            // as presence.
            return line.EnumerateObject().Select(p => p.Name).ToArray();
        }

        [Fact]
        public void Levels_BelowMinimumDropped_ErrorsGoToStandardError()
        {
            using (var console = new ConsoleCapture())
            {
                // With an info minimum, the debug entry is dropped.
                var logger = new Logger(new LoggerOptionsBuilder().WithLogLevel(LogLevel.Info).Build());
                logger.LogDebug("debug");
                logger.LogInfo("info");
                logger.LogWarning("warning");
                logger.LogError("error");
                logger.Dispose();

                // The error entry goes only to standard error, not also to standard output. It has
                // exactly timestamp, level and message, in that order.
                Assert.Equal(new[] { "info", "warning" }, console.Out.Select(l => l.GetProperty("level").GetString()));
                var error = Assert.Single(console.Error);
                Assert.Equal(new[] { "timestamp", "level", "message" }, Names(error));
                Assert.Equal("error", error.GetProperty("level").GetString());
                Assert.Equal("error", error.GetProperty("message").GetString());
                Assert.True(DateTime.TryParse(error.GetProperty("timestamp").GetString(), out _));
            }
        }

        [Fact]
        public void LogMetric_WritesNameValueTypeAndDimensions()
        {
            using (var console = new ConsoleCapture())
            {
                var logger = new Logger(new LoggerOptionsBuilder().Build());
                // The dimensions object's Host property becomes a lower-case "host" field after
                // "type". A metric without dimensions has just four fields, and its value is
                // written as a double.
                logger.LogMetric("count", 42L, new { Host = "a" });
                logger.LogMetric("ratio", 0.25);
                logger.Dispose();

                var lines = console.Out;
                Assert.Equal(new[] { "timestamp", "name", "value", "type", "host" }, Names(lines[0]));
                Assert.Equal("count", lines[0].GetProperty("name").GetString());
                Assert.Equal(42L, lines[0].GetProperty("value").GetInt64());
                Assert.Equal("Metric", lines[0].GetProperty("type").GetString());
                Assert.Equal("a", lines[0].GetProperty("host").GetString());
                Assert.Equal(new[] { "timestamp", "name", "value", "type" }, Names(lines[1]));
                Assert.Equal(0.25, lines[1].GetProperty("value").GetDouble());
            }
        }

        [Fact]
        public void Metadata_PropertiesBecomeCamelCaseFields()
        {
            // A fixed UTC time lets the expected "when" field be built from its round-trip "o"
            // format.
            var when = new DateTime(2026, 12, 10, 8, 30, 0, DateTimeKind.Utc);
            using (var console = new ConsoleCapture())
            {
                var logger = new Logger(new LoggerOptionsBuilder().Build());
                logger.LogInfo("shaped", new
                {
                    OrderId = 7,
                    Price = 1.5,
                    Paid = true,
                    Customer = new { FirstName = "Ada", Missing = (string)null },
                    Tags = new[] { "x", "y" },
                    Level = LogLevel.Warning,
                    When = when,
                    Note = (string)null,
                });
                logger.LogInfo("simple", "just a string");
                logger.LogInfo("cyclic", new Node());
                logger.LogInfo("list", new List<int> { 1, 2 });
                logger.LogInfo("nested list", new { Items = new List<int> { 1, 2 } });
                logger.Dispose();

                var lines = console.Out;
                // Skip(3) drops timestamp, level and message, and each remaining property's raw
                // text is joined for a single comparison. Null properties (Note, Missing) are left
                // out, the enum is written by name, nested objects and the string array are kept,
                // and the DateTime is a round-trip string.
                Assert.Equal(
                    "\"orderId\":7,\"price\":1.5,\"paid\":true,\"customer\":{\"firstName\":\"Ada\"},\"tags\":[\"x\",\"y\"],"
                    + "\"level\":\"Warning\",\"when\":\"" + when.ToString("o") + "\"",
                    string.Join(",", lines[0].EnumerateObject().Skip(3)));
                // Plain string metadata adds no fields beyond the three standard ones.
                Assert.Equal(new[] { "timestamp", "level", "message" }, Names(lines[1]));

                // This loop counts how many nested "next" objects appear before the chain is cut.
                var depth = 0;
                var next = lines[2].GetProperty("next");
                while (next.ValueKind == JsonValueKind.Object)
                {
                    next = next.GetProperty("next");
                    depth++;
                }
                Assert.Equal("...", next.GetString());
                // The cycle is cut after nine nested objects, and the cut point holds the string
                // "..." instead of an object.
                Assert.Equal(9, depth);
                // A List<int> is written as an object with a count field of 2, not as an array.
                // This holds both at the top level and when nested.
                Assert.Equal(2, lines[3].GetProperty("count").GetInt32());
                Assert.Equal(2, lines[4].GetProperty("items").GetProperty("count").GetInt32());
            }
        }

        [Fact]
        public void ContextMetadata_DependsOnTheStore()
        {
            // The store is filled before any logger uses it, so its field appears without any
            // AddMetadata call.
            var given = new PerRequestLoggerMetadataStore();
            given.Set("tenant", "t1");
            using (var console = new ConsoleCapture())
            {
                var perRequest = new Logger(new LoggerOptionsBuilder().WithPerRequestMetadataStore().Build());
                perRequest.AddMetadata("requestId", "r1");
                perRequest.LogInfo("per request");
                var byDefault = new Logger(new LoggerOptionsBuilder().Build());
                byDefault.AddMetadata("requestId", "r2");
                byDefault.LogInfo("default");
                // WithNoMetadataStore comes after WithPerRequestMetadataStore, and the "none" line
                // shows that the later call decides which store is used.
                var none = new Logger(new LoggerOptionsBuilder().WithPerRequestMetadataStore().WithNoMetadataStore().Build());
                none.AddMetadata("requestId", "r3");
                none.LogInfo("none");
                var withGiven = new Logger(new LoggerOptionsBuilder().WithMetadataStore(given).Build());
                withGiven.LogInfo("given");
                foreach (var logger in new[] { perRequest, byDefault, none, withGiven })
                {
                    logger.Dispose();
                }

                // Lines are keyed by message, which works only because each message is unique.
                var lines = console.Out.ToDictionary(l => l.GetProperty("message").GetString());
                Assert.Equal("r1", lines["per request"].GetProperty("requestId").GetString());
                // A logger built with default options drops metadata added through AddMetadata.
                Assert.False(lines["default"].TryGetProperty("requestId", out _));
                Assert.False(lines["none"].TryGetProperty("requestId", out _));
                Assert.Equal("t1", lines["given"].GetProperty("tenant").GetString());
            }
        }

        [Fact]
        public async Task ContextMetadata_StaysApartBetweenAsyncFlows()
        {
            using (var console = new ConsoleCapture())
            {
                var logger = new Logger(new LoggerOptionsBuilder().WithPerRequestMetadataStore().Build());
                // RunContinuationsAsynchronously stops SetResult from running the other flow's
                // continuation inline on the thread that completes it.
                var bothSet = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                var setCount = 0;
                async Task Flow(string requestId)
                {
                    // Each flow sets its id and then waits until both flows have set theirs. If
                    // the store were shared, the second set would overwrite the first and one line
                    // would carry the wrong id.
                    logger.AddMetadata("requestId", requestId);
                    if (Interlocked.Increment(ref setCount) == 2)
                    {
                        bothSet.SetResult(true);
                    }
                    await bothSet.Task;
                    logger.LogInfo(requestId);
                }
                await Task.WhenAll(Task.Run(() => Flow("a")), Task.Run(() => Flow("b")));
                logger.Dispose();

                Assert.Equal(2, console.Out.Count);
                // Each line's requestId must equal its own message, the id that flow set.
                Assert.All(console.Out, l => Assert.Equal(l.GetProperty("message").GetString(), l.GetProperty("requestId").GetString()));
            }
        }

        [Fact]
        public void Factories_ShareOneInfoLogger_OnlyPerRequestKeepsMetadata()
        {
            using (var console = new ConsoleCapture())
            {
                var defaultFactory = new DefaultLoggerFactory();
                var perRequestFactory = new PerRequestLoggerFactory();
                foreach (var (name, factory) in new (string, ILoggerFactory)[] { ("default", defaultFactory), ("perRequest", perRequestFactory) })
                {
                    // Each factory returns the same instance from every Create call.
                    var logger = factory.Create();
                    Assert.Same(logger, factory.Create());
                    logger.AddMetadata("requestId", name);
                    // Only the info entries appear in the output, so loggers from both factories
                    // drop debug entries.
                    logger.LogDebug(name);
                    logger.LogInfo(name);
                    ((IDisposable)logger).Dispose();
                }

                var lines = console.Out;
                Assert.Equal(new[] { "default", "perRequest" }, lines.Select(l => l.GetProperty("message").GetString()));
                // The default factory's logger drops AddMetadata fields, while the per-request
                // factory's logger keeps them.
                Assert.False(lines[0].TryGetProperty("requestId", out _));
                Assert.Equal("perRequest", lines[1].GetProperty("requestId").GetString());
            }
        }

        [Fact]
        public void Dispose_FlushesQueue_AndLaterEntriesAreStillWritten()
        {
            using (var console = new ConsoleCapture())
            using (var gate = new ManualResetEventSlim())
            {
                // HeldWriter wraps the capture writer, so held lines still reach console.Out once
                // released.
                Console.SetOut(new HeldWriter(gate, Console.Out));
                var logger = new Logger(new LoggerOptionsBuilder().Build());
                // More entries than the queue holds while the writer is held: none may be lost.
                var logging = Task.Run(() =>
                {
                    for (int i = 0; i < 1100; i++)
                    {
                        logger.LogInfo(i.ToString());
                    }
                });
                // Wait(500) returns without throwing if the loop is unfinished. This gives the
                // loop time to fill the queue while nothing can be written.
                logging.Wait(500);
                gate.Set();
                // The loop is known to be done only after the gate opens, because until then
                // writes may block it.
                logging.Wait();
                logger.Dispose();
                // An entry logged after Dispose is still written, and it comes last.
                logger.LogInfo("after");

                var expected = Enumerable.Range(0, 1100).Select(i => i.ToString()).Append("after");
                // All 1100 messages must appear in their original order with none lost, followed
                // by "after".
                Assert.Equal(expected, console.Out.Select(l => l.GetProperty("message").GetString()));
            }
        }
    }
}
