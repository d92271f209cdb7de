/*
 * Contract for level-based log calls, numeric metrics with optional dimensions, and key-value
 * context metadata.
 */
namespace NationalInstruments.SystemLink.Logging
{
    public interface ILogger
    {
        void LogDebug(string message, object metadata = null);
        void LogInfo(string message, object metadata = null);
        void LogWarning(string message, object metadata = null);
        void LogError(string message, object metadata = null);

        void LogMetric(string name, long value, object dimensions = null);
        void LogMetric(string name, double value, object dimensions = null);

        void AddMetadata(string key, object value);
    }
}
