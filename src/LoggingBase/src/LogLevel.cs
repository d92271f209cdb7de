/*
 * Severities in ascending order; Logger compares these numeric values against the minimum level.
 */
namespace NationalInstruments.SystemLink.Logging
{
    public enum LogLevel
    {
        Debug = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }
}
