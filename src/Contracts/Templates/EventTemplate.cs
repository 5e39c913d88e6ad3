using System;
using System.Collections.Generic;
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Contracts.Properties;
using TelemetryClient.Implementations;
using TelemetryClient.Implementations.Operations;
using TelemetryClient.Util;

namespace TelemetryClient.Contracts.Templates
{
    /// <summary> Emits events of one name to one outlet. </summary>
    public class EventTemplate
    {
        private readonly string _name;
        private readonly string _container;
        private readonly Lazy<IOutlet> _outlet;
        private readonly Func<IEnumerable<IImplicitProperty>> _implicitProperties;

        public EventTemplate(string name, string container, Lazy<IOutlet> outlet, Func<IEnumerable<IImplicitProperty>> implicitProperties)
        {
            _name = name;
            _container = container;
            _outlet = outlet;
            _implicitProperties = implicitProperties;
        }

        /// <summary> Creates an event under the current operation, lets the action fill it, then sends it. </summary>
        public void Emit(Action<IEvent> fill)
        {
            using (var telemetryEvent = new Event(_name, _container, Tracer.CurrentOperation, _outlet.Value.PushEvent))
            {
                _implicitProperties().ForEach(property => property.Store(telemetryEvent.Properties));
                fill(telemetryEvent);
            }
        }
    }
}
