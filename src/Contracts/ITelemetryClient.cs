using TelemetryClient.Contracts.Factories;

namespace TelemetryClient.Contracts
{
    /// <summary> The entry point that applications use to record telemetry. </summary>
    public interface ITelemetryClient
    {
        /// <summary> The template factory of a container; null names the default container. </summary>
        ITemplateFactory Get(string containerName = null);
        /// <summary> Sends the event with its own members as properties. </summary>
        void TrackEvent(TelemetryEvent telemetryEvent);
        /// <summary> Starts an operation that is sent when disposed. </summary>
        IOperation StartOperation(TelemetryOperation telemetryOperation);
    }
}
