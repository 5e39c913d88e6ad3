namespace TelemetryClient.Implementations.Logging
{
    /// <summary> One destination of the diagnostics log. </summary>
    internal interface ILoggingProvider
    {
        void Write(LogLevel logLevel, string message);
    }
}
