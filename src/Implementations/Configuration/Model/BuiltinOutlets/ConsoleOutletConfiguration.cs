/*
 * Settings for the console outlet, tagged with ConsoleOutlet; only the inherited name is
 * configurable.
 */
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Implementations.Outlets;

namespace TelemetryClient.Implementations.Configuration.Model.BuiltinOutlets {
    [OutletType(typeof(ConsoleOutlet))]
    public class ConsoleOutletConfiguration : OutletConfiguration { }
}
