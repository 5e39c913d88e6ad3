using System;
using System.Collections.Generic;
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Contracts.Properties;
using TelemetryClient.Implementations.Operations;
using TelemetryClient.Util;

namespace TelemetryClient.Contracts.Templates
{
    /// <summary> Starts operations of one name, sent to one outlet. </summary>
    public class OperationTemplate
    {
        private readonly string _name;
        private readonly string _container;
        private readonly Lazy<IOutlet> _outlet;
        private readonly Func<IEnumerable<IImplicitProperty>> _implicitProperties;

        public OperationTemplate(string name, string container, Lazy<IOutlet> outlet, Func<IEnumerable<IImplicitProperty>> implicitProperties)
        {
            _name = name;
            _container = container;
            _outlet = outlet;
            _implicitProperties = implicitProperties;
        }

        /// <summary> Starts an operation under the current one and makes it current until it is disposed. </summary>
        /// <param name="telemetryOperation"> The application's operation, whose members are stored on dispose. </param>
        public IOperation New(TelemetryOperation telemetryOperation = null)
        {
            var operation = new Operation(_name, _container, Tracer.CurrentOperation, _outlet.Value.PushOperation, telemetryOperation);
            _implicitProperties().ForEach(property => property.Store(operation.Properties));
            Tracer.CurrentOperation = operation;
            return operation;
        }
    }
}
