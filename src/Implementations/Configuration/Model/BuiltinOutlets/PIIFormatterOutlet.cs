using System.Linq;
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Contracts.Store;
using TelemetryClient.Implementations.Flatteners.Helpers;

namespace TelemetryClient.Implementations.Configuration.Model.BuiltinOutlets
{
    /// <summary>
    /// Defines the configuration proprieties for an outlet wich removes the marker for pii data in propeties store.
    /// </summary>
    [OutletType(typeof(PIIFormatterOutlet))]
    public class PIIFormatterOutletConfiguration : OutletConfiguration
    {
    }

    /// <summary> A built-in outlet type that removes the marker for pii data in properties store.. </summary>
    public class PIIFormatterOutlet : IOutlet
    {
        public PIIFormatterOutlet(PIIFormatterOutletConfiguration configuration)
        {
            Name = configuration.Name;
            PushOperation = new Outlet<IOperation>(currentOperation => RemoveAnonymizedData(currentOperation.Properties));
            PushEvent = new Outlet<IEvent>(currentEvent => RemoveAnonymizedData(currentEvent.Properties));
        }

        private void RemoveAnonymizedData(IPropertyStore properties)
        {
            var piiKeys = properties.PropertyKeys.Where(key => key.Contains(Tags.PIITag));
            foreach (var piiKey in piiKeys)
            {
                var searchKey = piiKey.Replace(Tags.PIITag, "");
                properties[searchKey] = properties[piiKey];
                properties.RemovePropertyByKey(piiKey);
            }
        }

        public string Name { get; private set; }

        public Outlet<IOperation> PushOperation { get; private set; }

        public Outlet<IEvent> PushEvent { get; private set; }
    }
}
