using System.Linq;
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Contracts.Store;
using TelemetryClient.Implementations.Flatteners.Helpers;

namespace TelemetryClient.Implementations.Configuration.Model.BuiltinOutlets
{
    /// <summary>
    /// Defines the configuration properties for an outlet wich removes the pii data from propeties store.
    /// </summary>
    [OutletType(typeof(PIIFilterOutlet))]
    public class PIIFilterOutletConfiguration : OutletConfiguration
    {
    }

    /// <summary> A built-in outlet type that removes the pii data from properties store.. </summary>
    public class PIIFilterOutlet : IOutlet
    {
        public PIIFilterOutlet(PIIFilterOutletConfiguration configuration)
        {
            Name = configuration.Name;
            PushOperation = new Outlet<IOperation>(currentOperation => FilterData(currentOperation.Properties));
            PushEvent = new Outlet<IEvent>(currentEvent => FilterData(currentEvent.Properties));
        }

        private void FilterData(IPropertyStore properties)
        {
            var piiKeys = properties.PropertyKeys.Where(key => key.Contains(Tags.PIITag));
            foreach (var piiKey in piiKeys)
            {
                properties.RemovePropertyByKey(piiKey);
            }
        }

        public string Name { get; private set; }

        public Outlet<IOperation> PushOperation { get; private set; }

        public Outlet<IEvent> PushEvent { get; private set; }
    }
}
