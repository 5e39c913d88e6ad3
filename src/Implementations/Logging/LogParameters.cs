/*
 * Immutable record of one log message, carrying its level, its text and the UTC time its caller
 * recorded.
 */
namespace TelemetryClient.Implementations.Logging
{
    public class LogParameters
    {
        public LogLevel LogLevel { get; }
        public string Message { get; }
        public System.DateTime UtcDate { get; }

        public LogParameters(
            LogLevel logLevel,
            string message, 
            System.DateTime utcDate)
        {
            LogLevel = logLevel;
            Message = message;
            UtcDate = utcDate;
        }
    }
}
