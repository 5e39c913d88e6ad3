/*
 * Both push delegates accept any operation or event and do nothing with it.
 */
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Implementations.Configuration.Model.BuiltinOutlets;

namespace TelemetryClient.Implementations.Outlets
{
    public class NullOutlet: IOutlet
    {
        public string Name => "Null";
        public Outlet<IOperation> PushOperation => Export;
        public Outlet<IEvent> PushEvent => Export;

        public static void Export<T>(T t){}
    }
}
