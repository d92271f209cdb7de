/*
 * Read-only settings that a Logger consults: the minimum level to write and the metadata store.
 */
namespace NationalInstruments.SystemLink.Logging
{
    public interface ILoggerOptions
    {
        LogLevel LogLevel { get; }
        ILoggerMetadataStore MetadataStore { get; }
    }
}
