/*
 * Separates logging calls from console output. Entries go into a bounded blocking queue that a
 * dedicated background thread drains, writing each one as a JSON line. Once the queue stops taking
 * entries, because it was completed or disposed or because the writer thread failed, entries are
 * written synchronously on the caller's thread instead.
 */
using System;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Threading;

namespace NationalInstruments.SystemLink.Logging
{
    internal class LoggerProcessor : IDisposable
    {
        private static readonly JsonSerializerOptions _serializerOptions;
        static LoggerProcessor()
        {
            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                Converters = { new LogEntryJsonConverter() },
            };
        }

        private const int _maxQueuedMessages = 1024;
        /// <summary>
        /// With 1024 entries already waiting, Add blocks the caller until the writer thread takes
        /// one.
        /// </summary>
        private readonly BlockingCollection<LogEntry> _queue = new BlockingCollection<LogEntry>(_maxQueuedMessages);
        private readonly Thread _outputThread;

        public LoggerProcessor()
        {
            // A background thread does not keep the process alive at exit.
            _outputThread = new Thread(ProcessLogQueue)
            {
                Name = "Console Logger Background Processor",
                IsBackground = true
            };

            _outputThread.Start();
        }

        public void Enqueue(LogEntry logEntry)
        {
            try
            {
                if (!_queue.IsAddingCompleted)
                {
                    try
                    {
                        // Adding can still be completed between the check and this call; that
                        // throws InvalidOperationException and falls through to the direct write.
                        _queue.Add(logEntry);
                        return;
                    }
                    catch (InvalidOperationException) { }
                }
            }
            catch (ObjectDisposedException) { }
            WriteLog(logEntry);
        }

        private void WriteLog(LogEntry logEntry)
        {
            // Error entries go to standard error and all other levels go to standard output.
            var textWriter = logEntry.LogLevel == LogLevel.Error ? Console.Error : Console.Out;
            string textEncoded = JsonSerializer.Serialize(logEntry, _serializerOptions);
            textWriter.WriteLine(textEncoded);
        }

        private void ProcessLogQueue()
        {
            try
            {
                foreach (LogEntry logEntry in _queue.GetConsumingEnumerable())
                {
                    WriteLog(logEntry);
                }
            }
            catch
            {
                // If a write fails, the queue is closed to further adds, so later entries take the
                // synchronous path in Enqueue.
                try
                {
                    _queue.CompleteAdding();
                }
                catch { }
            }
        }

        public void Dispose()
        {
            _queue?.CompleteAdding();

            try
            {
                // Waits at most 1.5 seconds for queued entries to be written before the queue is
                // disposed.
                _outputThread.Join(1500);
            }
            catch (ThreadStateException) { }

            _queue?.Dispose();
        }
    }
}
