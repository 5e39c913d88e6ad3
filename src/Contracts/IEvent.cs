using System;

namespace TelemetryClient.Contracts
{
    /// <summary> A single point-in-time telemetry item. </summary>
    public interface IEvent : ITelemetry
    {
        DateTimeOffset Timestamp { get; }
    }
}
