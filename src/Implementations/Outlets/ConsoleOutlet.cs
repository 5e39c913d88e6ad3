/*
 * Writes each operation or event to standard output as indented JSON text, built by the shared
 * BootstrapOutlets transform.
 */
using System;
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Implementations.Configuration.Model.BuiltinOutlets;

namespace TelemetryClient.Implementations.Outlets
{
    public class ConsoleOutlet: IOutlet
    {
        public string Name => "Console";
        public Outlet<IOperation> PushOperation => Export;
        public Outlet<IEvent> PushEvent => Export;

        public ConsoleOutlet(ConsoleOutletConfiguration configuration = null)
        {
        }

        public static void Export<T>(T t)
        {
            Console.WriteLine(BootstrapOutlets.TransformTelemetryToJObject(t).ToString());
        }
    }
}
