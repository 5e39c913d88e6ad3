/*
 * Outlet that writes each operation or event to Trace as the text of the JSON object built by
 * BootstrapOutlets. Both delegates go to the same generic Export.
 */
using System.Diagnostics;
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Implementations.Configuration.Model.BuiltinOutlets;

namespace TelemetryClient.Implementations.Outlets
{
  public class TraceOutlet : IOutlet
  {
        public string Name => "Trace";

        public Outlet<IOperation> PushOperation => Export;

        public Outlet<IEvent> PushEvent => Export;

        public TraceOutlet(ConsoleOutletConfiguration configuration = null)
        {
          
        }

        public static void Export<T>(T t)
        {
            var obj = BootstrapOutlets.TransformTelemetryToJObject(t);
            Trace.WriteLine(obj.ToString());
        }
    }
}
