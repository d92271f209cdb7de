/*
 * Contract for obtaining an ILogger; both factories here return one cached instance.
 */
namespace NationalInstruments.SystemLink.Logging
{
    public interface ILoggerFactory
    {
        ILogger Create();
    }
}
