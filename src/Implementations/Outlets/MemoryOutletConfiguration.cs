/*
 * Configures MemoryOutlet. The attribute links this type to that outlet, and a null MaxElements
 * means no limit.
 */
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Implementations.Configuration.Model;

namespace TelemetryClient.Implementations.Outlets
{
    [OutletType(typeof(MemoryOutlet))]
    public class MemoryOutletConfiguration: OutletConfiguration
    {
        public int? MaxElements;
    }
}
