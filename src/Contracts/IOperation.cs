using System;
using System.Collections.Generic;

namespace TelemetryClient.Contracts
{
    /// <summary> A timed unit of work, sent to its outlet when disposed. </summary>
    public interface IOperation : ITelemetry
    {
        /// <summary> Whether the work succeeded; null when not told. </summary>
        bool? Success { get; set; }
        DateTimeOffset StartTimestamp { get; }
        DateTimeOffset EndTimestamp { get; }
        /// <summary> The events emitted while this operation was current. </summary>
        IReadOnlyCollection<IEvent> Events { get; }
        void AddEvent(IEvent evt);
    }
}
