/*
 * Represents one timestamped telemetry event that joins its parent operation's trace and is pushed
 * to an outlet delegate when collected or disposed. The constructor gives it a fresh Id and UTC
 * timestamp. It takes the TraceId from the parent, or starts a new trace when there is none, and
 * registers the event with that parent. Dispose pushes the event once through Collect. Clone
 * yields a copy whose property store changes independently. Equality compares the identity fields
 * plus the serialized properties.
 */
using System;
using Newtonsoft.Json;
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Contracts.Store;
using TelemetryClient.Implementations.Logging;
using TelemetryClient.Implementations.Properties;
using TelemetryClient.Implementations.Serialization;

namespace TelemetryClient.Implementations
{
    public class Event : IEvent
    {
        /// <summary>
        /// Receives this event on Collect; it is the only way the event leaves this object.
        /// </summary>
        private readonly Outlet<IEvent> _outlet;
        private bool _disposed;
        
        [JsonProperty]
        public Guid Id { get; private set; }
        [JsonProperty]
        public Guid TraceId { get; private set; }
        [JsonProperty]
        public string Name { get; private set; }
        [JsonProperty]
        public string Container { get; private set; }
        [JsonProperty]
        public DateTimeOffset Timestamp { get; private set; }
        [JsonProperty]
        public IOperation Parent { get; private set; }
        
        [JsonProperty]
        public IPropertyStore Properties { get; private set; }

        /// <summary> Set by an outlet in a chain to end that chain. </summary>
        public bool IsDropped { get; set; }
        
        public Event(string name, string container, IOperation parent, Outlet<IEvent> outlet)
        {
            Name = name;
            Container = container;

            Id = Guid.NewGuid();
            Timestamp = DateTimeOffset.UtcNow;

            Parent = parent;
            _outlet = outlet;
            // An event without a parent starts its own trace, so its TraceId is new rather than
            // empty.
            TraceId = parent != null ? parent.TraceId : Guid.NewGuid();
            
            Parent?.AddEvent(this);

            Properties = new PropertyStore();
        }

        public void Dispose()
        {
            // A second Dispose only logs, so the event is not pushed to the outlet twice.
            if (_disposed)
            {
                Logger.Instance.Information($"[Event {Name}] - dispose called twice.");
                return;
            }

            try
            {
                Collect();
            }
            catch (Exception e)
            {
                Logger.Instance.Error($"[Event {Name}.Dispose] - exception caught - {e}");
            }
            finally
            {
                // Set even when Collect threw, so a failed push is never retried by a later
                // Dispose.
                _disposed = true;
            }
        }

        /// <summary>
        /// Unlike Dispose, this has no guard, so each direct call pushes the event to the outlet
        /// again.
        /// </summary>
        public void Collect()
        {
            _outlet(this);
        }
        
        /// <summary> A copy with its own copy of the properties. </summary>
        public ITelemetry Clone()
        {
            // The shallow copy shares Id, Parent, outlet and the disposed flag with the original.
            var clone = (Event)MemberwiseClone();
            clone.Properties = new PropertyStore(Properties);
            return clone;
        }

        public override string ToString()
        {
            return $"{nameof(Name)}: {Name}, {nameof(Timestamp)}: {Timestamp}, {nameof(TraceId)}: {TraceId}, {nameof(Id)}: {Id}, {nameof(Parent)}: {Parent}, " +
                   $"{nameof(Properties.PropertyKeys)}: {Properties.PropertyKeys}";
        }

        protected bool Equals(Event other)
        {
            // Properties are compared by their JSON text, so two stores with equal raw values
            // count as equal.
            return Equals(Id, other.Id) && Equals(TraceId, other.TraceId) && string.Equals(Name, other.Name) && string.Equals(Container, other.Container) && Equals(Parent, other.Parent) && Timestamp.Equals(other.Timestamp)
                   && (Properties == null ? other.Properties == null : Properties.ToJsonString().Equals(other.Properties.ToJsonString()));
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((Event)obj);
        }

        /// <summary>
        /// Uses only Id, TraceId, Name and Timestamp, all of which Equals also compares, so events
        /// that are equal always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Id.GetHashCode();
                hashCode = (hashCode * 397) ^ TraceId.GetHashCode();
                hashCode = (hashCode * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Timestamp.GetHashCode();
                return hashCode;
            }
        }
    }
}
