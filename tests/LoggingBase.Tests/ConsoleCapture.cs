using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

// Console capture is process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NationalInstruments.SystemLink.Logging.Tests
{
    // Swaps Console.Out and Console.Error for string writers until disposed, and reads back the
    // JSON lines written to them. Dispose the logger first so that its queue is flushed.
    internal sealed class ConsoleCapture : IDisposable
    {
        /// <summary>
        /// The originals are read at field initialisation, before the constructor swaps the
        /// writers, so Dispose restores what was there before.
        /// </summary>
        private readonly TextWriter _out = Console.Out;
        private readonly TextWriter _error = Console.Error;
        private readonly StringWriter _capturedOut = new StringWriter();
        private readonly StringWriter _capturedError = new StringWriter();

        public ConsoleCapture()
        {
            Console.SetOut(_capturedOut);
            Console.SetError(_capturedError);
        }

        public List<JsonElement> Out => Parse(_capturedOut);
        public List<JsonElement> Error => Parse(_capturedError);

        private static List<JsonElement> Parse(StringWriter writer)
        {
            // TrimEntries strips a trailing '\r' from Windows line endings, and RemoveEmptyEntries
            // drops the empty piece after the final newline. Every remaining line must be one JSON
            // document, or parsing throws.
            return writer.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(line => JsonDocument.Parse(line).RootElement).ToList();
        }

        public void Dispose()
        {
            Console.SetOut(_out);
            Console.SetError(_error);
        }
    }
}
