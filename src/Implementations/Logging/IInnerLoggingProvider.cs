namespace TelemetryClient.Implementations.Logging
{
    /// <summary> Writes one queued log entry. </summary>
    internal interface IInnerLoggingProvider
    {
        void Write(LogParameters parameters);
    }
}
