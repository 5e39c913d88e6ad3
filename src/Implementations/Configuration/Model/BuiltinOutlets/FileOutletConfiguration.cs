/*
 * Settings for the file outlet, tagged with FileOutlet; adds nothing beyond the name.
 */
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Implementations.Outlets;

namespace TelemetryClient.Implementations.Configuration.Model.BuiltinOutlets {
    [OutletType(typeof(FileOutlet))]
    public class FileOutletConfiguration : OutletConfiguration { }
}
