using System;
using TelemetryClient.Contracts.Store;

namespace TelemetryClient.Contracts
{
    /// <summary> What operations and events share: identity, trace, properties and delivery to an outlet. </summary>
    public interface ITelemetry : IDisposable
    {
        /// <summary> The unique id of this telemetry item. </summary>
        Guid Id { get; }
        /// <summary> The id shared by an operation and everything started inside it. </summary>
        Guid TraceId { get; }
        /// <summary> The name of the operation or event. </summary>
        string Name { get; }
        /// <summary> The container whose template created it. </summary>
        string Container { get; }
        /// <summary> The operation it was started in, or null. </summary>
        IOperation Parent { get; }
        /// <summary> The properties sent with it. </summary>
        IPropertyStore Properties { get; }
        /// <summary> Set by an outlet in a chain to end that chain for this item. </summary>
        bool IsDropped { get; set; }
        /// <summary> Sends the item to its outlet. </summary>
        void Collect();
        /// <summary> A copy with its own copy of the property store. </summary>
        ITelemetry Clone();
    }
}
