/*
 * Severity of an entry in the library's own diagnostics log.
 */
namespace TelemetryClient.Implementations.Logging
{
    public enum LogLevel
    {
        Info,
        Warn,
        Error
    }
}
