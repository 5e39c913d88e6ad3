/*
 * Records one traced operation: its names, ids, start and end times, success flag, properties,
 * child operations and events. Creating one sets a new Id, reuses the parent's TraceId so a whole
 * tree shares one trace, and registers the operation with its parent. Dispose completes it: it
 * flattens any telemetry object into the properties, stamps the end time, makes the parent current
 * in Tracer and hands the operation to its outlet. Equality is by value, with properties compared
 * through their JSON text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json;
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Model;
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Contracts.Store;
using TelemetryClient.Implementations.Flatteners;
using TelemetryClient.Implementations.Logging;
using TelemetryClient.Implementations.Properties;

namespace TelemetryClient.Implementations.Operations
{
    public class Operation : ITraceOperation
    {
        private bool _disposed;
        
        private readonly Outlet<IOperation> _outlet;
        private readonly TelemetryOperation _operationTelemetry;
        
        /// <summary>
        /// Concurrent queues let children and events be added from several threads, and readers see
        /// them in arrival order.
        /// </summary>
        [JsonProperty]
        private readonly ConcurrentQueue<IOperation> _children = new ConcurrentQueue<IOperation>();
        
        [JsonProperty]
        private readonly ConcurrentQueue<IEvent> _events = new ConcurrentQueue<IEvent>();
        
        [JsonProperty] public string Name { get; private set; }
        
        [JsonProperty] public string Container { get; private set; }

        [JsonProperty] public Guid Id { get; private set; }
        
        [JsonProperty] public Guid TraceId { get; private set; }

        [JsonProperty] public IPropertyStore Properties { get; private set; }
        
        [JsonProperty] public bool? Success { get; set; }

        [JsonProperty]
        public IOperation Parent { get; private set; }
        public IReadOnlyCollection<IOperation> Children => _children;


        [JsonProperty] public DateTimeOffset StartTimestamp { get; private set; }
        
        [JsonProperty] public DateTimeOffset EndTimestamp { get; private set; }
        [JsonProperty] public IReadOnlyCollection<IEvent> Events => _events;

        /// <summary> Set by an outlet in a chain to end that chain. </summary>
        public bool IsDropped { get; set; }

        public Operation(string name, string container, IOperation parent,
            Outlet<IOperation> outlet, TelemetryOperation operationTelemetry = null)
        {
            Name = name;
            Container = container;
            Parent = parent;
            _outlet = outlet;
            _operationTelemetry = operationTelemetry;
            Id = Guid.NewGuid();
            // A root operation starts a new trace, and each descendant copies the root's TraceId
            // through its parent.
            TraceId = Parent?.TraceId ?? Guid.NewGuid();
            StartTimestamp = DateTimeOffset.UtcNow;
            Properties = new PropertyStore();
                                              
            // ReSharper disable once SuspiciousTypeConversion.Global
            (parent as ITraceOperation)?.AddChild(this);
        }

        public void Dispose()
        {
            // A second Dispose only logs a warning, so the operation is not sent to the outlet
            // twice.
            if (_disposed)
            {
                Logger.Instance.Warning($"[Operation {Name}] - disposed called twice.");
                return;
            }

            try
            {
                if (_operationTelemetry != null)
                {
                    // With inline set, JsFlattener ignores the empty key and writes each top-level
                    // member of the telemetry object as its own property.
                    var property = new Property<object>("", new JsFlattener<object>(true));
                    Properties.Set(property, _operationTelemetry);
                }
                
                EndTimestamp = DateTimeOffset.UtcNow;
                // The parent becomes the current operation whether or not this operation was the
                // current one.
                Tracer.RemoveOperation(this);
                Collect();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error($"[Operation {Name}.Dispose] - exception caught - {ex}");
            }
            finally
            {
                // Set in finally, so even a failed Dispose counts as done and is not run again.
                _disposed = true;
            }
        }

        public void Collect()
        {
            _outlet(this);
        }

        /// <summary> A copy that shares children and events but has its own copy of the properties. </summary>
        public ITelemetry Clone()
        {
            // The clone also keeps the same Id, TraceId, timestamps and outlet.
            var clone = (Operation) MemberwiseClone();
            clone.Properties = new PropertyStore(Properties);
            return clone;
        }

        public void AddChild(IOperation child)
        {
            _children.Enqueue(child);
        }

        public void AddEvent(IEvent evt)
        {
            _events.Enqueue(evt);
        }
        
        public override string ToString()
        {
            return $"{nameof(Name)}: {Name}, " +
                   $"{nameof(Success)}: {Success}, " +
                   $"{nameof(StartTimestamp)}: {StartTimestamp}, " +
                   $"{nameof(EndTimestamp)}: {EndTimestamp}, " +
                   $"{nameof(TraceId)}: {TraceId}, " +
                   $"{nameof(Id)}: {Id}, " +
                   $"{nameof(Parent)}: {Parent}, " +
                   $"Properties: {Properties.ToJsonString()}";
        }

        protected bool Equals(Operation other)
        {
            // The child and event queues and the parent go through object.Equals, which for these
            // queues means the same instance. Properties are compared as JSON text, and a null
            // Properties matches only a null on the other side.
            return Equals(Name, other.Name) && 
                Equals(Container, other.Container) && 
                Equals(Id, other.Id) && 
                Equals(TraceId, other.TraceId) && 
                Equals(Success, other.Success) && 
                Equals(StartTimestamp, other.StartTimestamp) && 
                Equals(EndTimestamp, other.EndTimestamp) && 
                Equals(Children, other.Children) && 
                Equals(Parent, other.Parent) && 
                Equals(Events, other.Events) &&
                (Properties?.ToJsonString().Equals(other.Properties.ToJsonString()) ?? other.Properties == null);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a subclass never equals an
            // Operation.
            return obj.GetType() == GetType() && Equals((Operation) obj);
        }
        

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes a subset of the fields that Equals compares, multiplying by 397 before
                // each XOR, so equal operations hash alike. Success and EndTimestamp change after
                // creation, and the hash changes with them.
                var hashCode = Name?.GetHashCode() ?? 0;
                hashCode = (hashCode * 397) ^ Id.GetHashCode();
                hashCode = (hashCode * 397) ^ TraceId.GetHashCode();
                hashCode = (hashCode * 397) ^ Success.GetHashCode();
                hashCode = (hashCode * 397) ^ StartTimestamp.GetHashCode();
                hashCode = (hashCode * 397) ^ EndTimestamp.GetHashCode();
                
                return hashCode;
            }
        }
    }
}
