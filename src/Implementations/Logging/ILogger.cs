namespace TelemetryClient.Implementations.Logging
{
    /// <summary> The library's own diagnostics log. </summary>
    internal interface ILogger
    {
        void Error(string message);
        void Warning(string message);
        void Information(string message);
    }
}
