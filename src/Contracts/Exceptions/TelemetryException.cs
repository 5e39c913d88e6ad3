using System;

namespace TelemetryClient.Contracts.Exceptions
{
    /// <summary> Thrown by the library for telemetry it cannot handle. </summary>
    public class TelemetryException : Exception
    {
        public TelemetryException()
        {
        }

        public TelemetryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
