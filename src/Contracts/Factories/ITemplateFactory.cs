using System;
using TelemetryClient.Contracts.Properties;
using TelemetryClient.Contracts.Templates;

namespace TelemetryClient.Contracts.Factories
{
    /// <summary> Makes the operation and event templates and the properties of one container. </summary>
    public interface ITemplateFactory
    {
        OperationTemplate Operation(string name);
        OperationTemplate Operation(string name, string container);
        EventTemplate Event(string name);
        EventTemplate Event(string name, string container);
        IProperty Property(string name);
        /// <summary> With inline true the value's members are stored at the top level. </summary>
        IProperty<T> Property<T>(string name, bool inline = false);
        /// <summary> Adds a property whose value the provider gives to every later operation and event. </summary>
        void RegisterImplicitProperty<T>(string name, Func<T> provider, bool inline = false);
        ITemplateFactory Clone();
    }
}
