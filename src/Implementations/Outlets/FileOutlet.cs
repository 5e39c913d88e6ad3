/*
 * Appends each operation or event as JSON text to a log file in the temp folder. Both push
 * delegates share one background worker that runs one action at a time. Writes therefore keep
 * their order and happen off the caller's thread.
 */
using System.Reflection;
using System.IO;
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Implementations.Configuration.Model.BuiltinOutlets;

namespace TelemetryClient.Implementations.Outlets
{
    public class FileOutlet:IOutlet
    {
        public string Name => "FileOutlet";
        public Outlet<IOperation> PushOperation { get; }
        public Outlet<IEvent> PushEvent { get; }
        
        public FileOutlet(FileOutletConfiguration configuration = null)
        {
            var backgroundWorker = BootstrapOutlets.BackgroundThreaded();
             PushOperation = BootstrapOutlets.OnBackground<IOperation>(backgroundWorker, Export);
             PushEvent = BootstrapOutlets.OnBackground<IEvent>(backgroundWorker, Export);
        }

        static void Export<T>(T t)
        {
            var obj = BootstrapOutlets.TransformTelemetryToJObject(t);
            // When there is no entry assembly, the name part is empty and the file is just
            // "_telemetry.log". Each item is followed by a newline.
            File.AppendAllText($"{Path.GetTempPath()}/{Assembly.GetEntryAssembly()?.GetName().Name}_telemetry.log", $"{obj}{System.Environment.NewLine}");
        }
    }
}
