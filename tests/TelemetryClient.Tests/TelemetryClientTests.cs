/*
 * Runs the client end to end: configuration from XML, from a missing file and from code, then
 * events, nested operations, templates of an unknown container, sensitive members, the built-in
 * outlets, serialization and the library's error log. Most tests route everything to a memory
 * outlet via MemoryConfig and read the static MemoryOutlet.Items, expecting it to hold only their
 * own client's records. Outlets and logs that write on a background worker are read with WaitFor
 * polling. Console and Trace output are captured with ConsoleOf and TraceCapture, which restore
 * the previous state afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Attributes;
using TelemetryClient.Contracts.Exceptions;
using TelemetryClient.Implementations.Configuration.Model;
using TelemetryClient.Implementations.Configuration.Model.BuiltinOutlets;
using TelemetryClient.Implementations.Outlets;
using TelemetryClient.Implementations.Serialization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelemetryClient.Tests
{
    /// <summary>
    /// Its members become the properties Button and Count; Count is read back as the text "2".
    /// </summary>
    public class Clicked : TelemetryEvent
    {
        public string Button { get; set; }
        public int Count { get; set; }
    }

    public class Saving : TelemetryOperation
    {
        public string Document { get; set; }
    }

    /// <summary>
    /// Email is stored under Mail as the Base64 SHA-256 hash of its UTF-8 text, and the Email key
    /// itself never appears.
    /// </summary>
    public class SignedIn : TelemetryEvent
    {
        [TelemetryProperty(Name = "Mail", Sensitive = true)]
        public string Email { get; set; }
        public string Plan { get; set; }
    }

    /// <summary> Collects what is written to the Trace listeners. </summary>
    public sealed class TraceCapture : TraceListener
    {
        private readonly StringBuilder _text = new StringBuilder();
        public TraceCapture() { Trace.Listeners.Add(this); }
        public string Text { get { lock (_text) { return _text.ToString(); } } }
        public override void Write(string message) { lock (_text) { _text.Append(message); } }
        public override void WriteLine(string message) => Write(message + "\n");
        protected override void Dispose(bool disposing) { Trace.Listeners.Remove(this); base.Dispose(disposing); }
    }

    public class TelemetryClientTests
    {
        internal static TelemetryConfiguration MemoryConfig(params OutletConfiguration[] more)
        {
            // One default container routes both events and operations to the outlet named m.
            var configuration = new TelemetryConfiguration
            {
                Containers = { new TelemetryConfigurationContainer { DefaultEventOutlet = "m", DefaultOperationOutlet = "m" } }
            };
            // The memory outlet is added first, and BuiltinOutletsWriteTheirRecords replaces
            // Outlets[0] relying on that.
            configuration.Outlets.Add(new MemoryOutletConfiguration { Name = "m" });
            configuration.Outlets.AddRange(more);
            return configuration;
        }

        internal static ITelemetryClient MemoryClient() => new TelemetryClientBuilder().WithConfig(MemoryConfig()).Build();

        /// <summary>
        /// Null when there is no entry assembly, in which case both log file names start with the
        /// bare suffix.
        /// </summary>
        private static readonly string EntryName = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name;

        /// <summary>
        /// The tests expect the file outlet to write to this path in the temp folder.
        /// </summary>
        private static readonly string FileOutletPath = Path.Combine(Path.GetTempPath(), $"{EntryName}_telemetry.log");

        /// <summary>
        /// Compares by text, so an int property holding 2 reads as "2".
        /// </summary>
        internal static string Value(ITelemetry telemetry, string key) => telemetry.Properties[key].RawValue.ToString();

        /// <summary> Reads until the text shows up, for outlets and logs that write on a background worker. </summary>
        private static string WaitFor(Func<string> read, string text)
        {
            var content = "";
            for (var i = 0; i < 100 && !content.Contains(text); i++)
            {
                Thread.Sleep(50);
                content = read();
            }
            return content;
        }

        /// <summary>
        /// A file that does not exist yet counts as empty text.
        /// </summary>
        private static string WaitForFile(string path, string text) => WaitFor(() => File.Exists(path) ? File.ReadAllText(path) : "", text);

        private static string ConsoleOf(Action action)
        {
            var previous = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally so a throwing action cannot leave the console redirected for
                // later tests.
                Console.SetOut(previous);
            }
            return output.ToString();
        }

        [Fact]
        public void XmlConfigurationRoutesToTheOutletsThatItNames()
        {
            // config.xml is expected to send Clicked and Saving to the console along with the text
            // XmlApp, and an event named Other to the file outlet.
            var client = new TelemetryClientBuilder().LoadConfig("config.xml").Build();
            // A fresh GUID lets the file, which may hold records from earlier runs, be matched to
            // this run only.
            var mark = Guid.NewGuid().ToString();

            var console = ConsoleOf(() =>
            {
                client.TrackEvent(new Clicked { Button = mark });
                client.StartOperation(new Saving { Document = mark }).Dispose();
            });

            Assert.Contains("\"Name\": \"Clicked\"", console);
            Assert.Contains("\"Name\": \"Saving\"", console);
            Assert.Contains("XmlApp", console);
            client.TrackEvent(new Clicked { Name = "Other", Button = mark });
            // The file is polled because the write may happen after TrackEvent returns.
            Assert.Contains(mark, WaitForFile(FileOutletPath, mark));
        }

        [Fact]
        public void MissingConfigurationFileGivesTheDefaultConfiguration()
        {
            using (var trace = new TraceCapture())
            {
                // A missing file is expected to fall back to a configuration whose events appear
                // in the Trace output.
                var client = new TelemetryClientBuilder().LoadConfig("no-such-file.xml").Build();
                client.TrackEvent(new Clicked { Button = "fallback" });
                Assert.Contains("fallback", trace.Text);
            }
        }

        [Fact]
        public void ConfigurationInCodeIsReusedUntilChanged()
        {
            var builder = new TelemetryClientBuilder().WithConfig(MemoryConfig()).WithApplicationName("CodeApp");
            var client = builder.Build();
            // A builder with no configuration of its own returns the client already built.
            Assert.Same(client, new TelemetryClientBuilder().Build());

            client.TrackEvent(new Clicked());
            Assert.Equal("CodeApp", Value(MemoryOutlet.Items.Single(), "ApplicationName"));

            // Changing the configuration builds a new client; with telemetry disabled it sends
            // nothing, so only the first event stays in memory.
            var disabled = builder.WithConfig(MemoryConfig()).WithTelemetryEnabled(false).Build();
            Assert.NotSame(client, disabled);
            disabled.TrackEvent(new Clicked());
            disabled.StartOperation(new Saving()).Dispose();
            Assert.Single(MemoryOutlet.Items);
        }

        [Fact]
        public void TrackEventSendsItsOwnMembersAndTheImplicitOnes()
        {
            var client = MemoryClient();
            // A null event is expected to send nothing, so Single below still holds.
            client.TrackEvent(null);
            client.TrackEvent(new Clicked { Button = "ok", Count = 2 });

            var record = Assert.IsAssignableFrom<IEvent>(MemoryOutlet.Items.Single());
            Assert.Equal("Clicked", record.Name);
            Assert.Equal("ok", Value(record, "Button"));
            Assert.Equal("2", Value(record, "Count"));
            Assert.Contains("ApplicationName", record.Properties.PropertyKeys);
            Assert.Contains("Environment", record.Properties.PropertyKeys);
            // The base class's Name becomes the record's name rather than a property.
            Assert.DoesNotContain("Name", record.Properties.PropertyKeys);
            var userName = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.UserName));
            // Environment holds a JSON object whose UserName is the first four bytes of the
            // SHA-256 hash of the user name, read as an Int32 in machine byte order.
            Assert.Equal(BitConverter.ToInt32(userName, 0), (int)((Newtonsoft.Json.Linq.JToken)record.Properties["Environment"].RawValue)["UserName"]);
        }

        [Fact]
        public void OperationCarriesItsChildrenAndEvents()
        {
            var client = MemoryClient();
            using (var op = client.StartOperation(new Saving { Document = "a.txt" }))
            {
                // Inner is disposed before Clicked is tracked, yet both run while op is current
                // and so are expected to belong to it.
                using (client.StartOperation(new TelemetryOperation { Name = "Inner" }))
                {
                }
                client.TrackEvent(new Clicked());
                op.Success = true;
            }

            var record = Assert.IsAssignableFrom<ITraceOperation>(MemoryOutlet.Items.Last());
            // Three records arrive: Inner and Clicked when each ends, then Saving last carrying
            // both again as its child and event.
            Assert.Equal(3, MemoryOutlet.Items.Count);
            Assert.True(record.Success);
            Assert.True(record.StartTimestamp <= record.EndTimestamp);
            Assert.Equal("a.txt", Value(record, "Document"));
            Assert.Equal("Inner", record.Children.Single().Name);
            Assert.Equal("Clicked", record.Events.Single().Name);
            Assert.Equal(record.TraceId, record.Children.Single().TraceId);
            Assert.Equal(record.TraceId, record.Events.Single().TraceId);
            // Disposing the outermost operation must clear the current operation, or later
            // telemetry would be parented to it.
            Assert.Null(Implementations.Operations.Tracer.CurrentOperation);
        }

        [Fact]
        public void TemplateFactoryOfAnUnknownContainerCopiesTheDefault()
        {
            // An unknown container is expected to get a copy of the default factory, still routed
            // to m.
            var tf = MemoryClient().Get("Unknown");
            // Registered on this factory, the provider's value is stored into both the later event
            // and the later operation.
            tf.RegisterImplicitProperty("Build", () => 42);

            // Set returns the store, so the typed and untyped properties chain in one expression.
            tf.Event("Ping").Emit(ev => ev.Properties.Set(tf.Property<int>("Count"), 3).Set(tf.Property("Tag"), "t"));
            tf.Operation("Work").New().Dispose();

            var ping = MemoryOutlet.Items.First();
            Assert.Equal("3", Value(ping, "Count"));
            Assert.Equal("t", Value(ping, "Tag"));
            Assert.Equal("42", Value(ping, "Build"));
            Assert.Equal("42", Value(MemoryOutlet.Items.Last(), "Build"));
        }

        [Fact]
        public void SensitiveMembersAreRenamedAndHashed()
        {
            var client = MemoryClient();
            client.TrackEvent(new SignedIn { Email = "a@b.c", Plan = "free" });
            // A null sensitive value still yields a Mail key, holding a JSON null instead of a
            // hash.
            client.TrackEvent(new SignedIn { Email = null, Plan = "paid" });

            var record = MemoryOutlet.Items.First();
            var hash = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes("a@b.c")));
            Assert.Equal(hash, Value(record, "Mail"));
            Assert.DoesNotContain("Email", record.Properties.PropertyKeys);
            var withoutMail = MemoryOutlet.Items.Last();
            Assert.Equal("paid", Value(withoutMail, "Plan"));
            Assert.Equal(Newtonsoft.Json.Linq.JTokenType.Null, ((Newtonsoft.Json.Linq.JToken)withoutMail.Properties["Mail"].RawValue).Type);
        }

        [Fact]
        public void BuiltinOutletsWriteTheirRecords()
        {
            var configuration = MemoryConfig(new ConsoleOutletConfiguration { Name = "c" }, new FileOutletConfiguration { Name = "f" });
            // The memory outlet keeps at most one element, so of the two operations only Second
            // remains.
            configuration.Outlets[0] = new MemoryOutletConfiguration { Name = "m", MaxElements = 1 };
            // With no default event outlet, only events named in the container reach console or
            // file; ToTrace, named nowhere, is expected in the Trace output.
            configuration.Containers[0].DefaultEventOutlet = null;
            configuration.Containers[0].Events.Add(new EventConfiguration { Name = "ToConsole", Outlet = "c" });
            configuration.Containers[0].Events.Add(new EventConfiguration { Name = "ToFile", Outlet = "f" });
            var client = new TelemetryClientBuilder().WithConfig(configuration).Build();
            var mark = Guid.NewGuid().ToString();

            using (var trace = new TraceCapture())
            {
                var console = ConsoleOf(() => client.TrackEvent(new Clicked { Name = "ToConsole", Button = mark }));
                client.TrackEvent(new Clicked { Name = "ToTrace", Button = mark });
                client.TrackEvent(new Clicked { Name = "ToFile", Button = mark });
                client.StartOperation(new Saving { Name = "First" }).Dispose();
                client.StartOperation(new Saving { Name = "Second" }).Dispose();

                Assert.Contains(mark, console);
                Assert.Contains("\"Name\": \"ToTrace\"", trace.Text);
                // The console event must not also appear in Trace.
                Assert.DoesNotContain("ToConsole", trace.Text);
            }
            // The file holds JSON records one after another, possibly from earlier runs, so
            // SupportMultipleContent reads them in turn and the mark picks out this run's record.
            var reader = new Newtonsoft.Json.JsonTextReader(new StringReader(WaitForFile(FileOutletPath, mark))) { SupportMultipleContent = true };
            var records = new System.Collections.Generic.List<Newtonsoft.Json.Linq.JObject>();
            while (reader.Read())
            {
                records.Add(Newtonsoft.Json.Linq.JObject.Load(reader));
            }
            Assert.Equal("ToFile", (string)records.Single(r => r.ToString().Contains(mark))["Name"]);
            Assert.Equal("Second", MemoryOutlet.Items.Single().Name);
        }

        [Fact]
        public void SerializedTelemetryDeserializesBack()
        {
            var client = MemoryClient();
            using (client.StartOperation(new Saving { Document = "d" }))
            {
                client.StartOperation(new TelemetryOperation { Name = "Inner" }).Dispose();
                client.TrackEvent(new Clicked());
            }
            var serializer = new TelemetrySerializer();
            var original = (ITraceOperation)MemoryOutlet.Items.Last();

            var json = serializer.Serialize(original);
            var copy = Assert.IsAssignableFrom<ITraceOperation>(serializer.Deserialize(json));

            // The JSON carries $type names, which Deserialize uses to rebuild the operation with
            // its children and events.
            Assert.Contains("$type", json);
            Assert.Equal(original.Name, copy.Name);
            Assert.Equal(original.Id, copy.Id);
            Assert.Equal(original.TraceId, copy.TraceId);
            Assert.Equal(original.EndTimestamp, copy.EndTimestamp);
            Assert.Equal(original.Properties.ToJsonString(), copy.Properties.ToJsonString());
            Assert.Equal("Inner", copy.Children.Single().Name);
            Assert.Equal("Clicked", copy.Events.Single().Name);
            Assert.Throws<TelemetryException>(() => serializer.Deserialize("not json"));
            // Renaming the stored value type to a different one is expected to be rejected with
            // TelemetryException, as malformed text is.
            var otherType = json.Replace("Properties.JsValue,", "Properties.PropertyValue`1[[System.Object, System.Private.CoreLib]],");
            Assert.Throws<TelemetryException>(() => serializer.Deserialize(otherType));
        }

        [Fact]
        public void LibraryErrorsGoToTraceAndTheRollingLog()
        {
            // A unique name lets this entry be found in trace and in rolling log files that may
            // hold earlier runs.
            var missing = "missing-" + Guid.NewGuid() + ".xml";
            using (var trace = new TraceCapture())
            {
                // LoadConfig alone, without Build, is expected to report the missing file as an
                // error.
                new TelemetryClientBuilder().LoadConfig(missing);
                Assert.Contains("[ERROR]", trace.Text);
                Assert.Contains(missing, trace.Text);
            }
            var folder = Path.Combine(Path.GetTempPath(), "TelemetryClient");
            // All rolling files for this entry assembly are read together, since the entry may be
            // in any of them, and are polled because entries are written from a queue.
            var logged = WaitFor(() => string.Concat(Directory.GetFiles(folder, $"{EntryName}_telemetryclient.log.*").Select(File.ReadAllText)), missing);
            Assert.Contains("[ERROR]", logged);
            Assert.Contains(missing, logged);
        }
    }
}
