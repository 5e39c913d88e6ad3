/*
 * Checks how outlets combine: a composed pipeline built from configuration, plus the
 * BootstrapOutlets helpers, ScopedOutlet and forwarding to a next outlet, each called directly on
 * records MemoryOutlet collected. PassOutlet and DropOutlet are minimal outlets that their
 * configuration classes reach through OutletType. The assertions read the static
 * MemoryOutlet.Items, so they expect it to hold only the current test's records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Exceptions;
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Implementations.Configuration.Model;
using TelemetryClient.Implementations.Configuration.Model.BuiltinOutlets;
using TelemetryClient.Implementations.Flatteners.Helpers;
using TelemetryClient.Implementations.Outlets;
using TelemetryClient.Util;
using Xunit;

namespace TelemetryClient.Tests
{
    /// <summary>
    /// OutletType links this configuration to DropOutlet, whose constructor takes an instance of
    /// it.
    /// </summary>
    [OutletType(typeof(DropOutlet))]
    public class DropOutletConfiguration : OutletConfiguration
    {
        public DropRule Rule { get; set; }
    }

    /// <summary> A nested configuration class that refers to itself and that two outlets share. </summary>
    public class DropRule
    {
        public string Name { get; set; }
        public DropRule Next { get; set; }
    }

    [OutletType(typeof(PassOutlet))]
    public class PassOutletConfiguration : OutletConfiguration
    {
        public DropRule Rule { get; set; }
    }

    /// <summary> Lets everything through. </summary>
    public class PassOutlet : IOutlet
    {
        public PassOutlet(PassOutletConfiguration configuration)
        {
        }

        public string Name => "Pass";
        /// <summary>
        /// Both pushes do nothing and leave IsDropped false.
        /// </summary>
        public Outlet<IOperation> PushOperation => operation => { };
        public Outlet<IEvent> PushEvent => telemetryEvent => { };
    }

    /// <summary> Ends the chain that it stands in. </summary>
    public class DropOutlet : IOutlet
    {
        public DropOutlet(DropOutletConfiguration configuration)
        {
        }

        public string Name => "Drop";
        /// <summary>
        /// Setting IsDropped ends the chain for that item, so outlets after this one in the same
        /// chain are not expected to receive it.
        /// </summary>
        public Outlet<IOperation> PushOperation => operation => operation.IsDropped = true;
        public Outlet<IEvent> PushEvent => telemetryEvent => telemetryEvent.IsDropped = true;
    }

    public class OutletTests
    {
        [Fact]
        public void ComposedPipelineFiltersAndFormatsPersonalData()
        {
            var configuration = TelemetryClientTests.MemoryConfig(
                new PIIFilterOutletConfiguration { Name = "pii" },
                new PIIFormatterOutletConfiguration { Name = "fmt" },
                new DropOutletConfiguration { Name = "drop" },
                new ComposedOutletConfiguration { Name = "composed", Pipeline = "pii|m,fmt|m;drop|m" });
            // Routing both defaults to composed sends every default-container event and operation
            // through the pipeline, which pairs pii, fmt and drop each with the memory outlet m.
            configuration.Containers[0].DefaultEventOutlet = configuration.Containers[0].DefaultOperationOutlet = "composed";
            var tf = new TelemetryClientBuilder().WithConfig(configuration).Build().Get();
            // The PIITag prefix marks the property as personal data; no expected record keeps the
            // prefixed key.
            var email = tf.Property<string>(Tags.PIITag + "Email");

            tf.Event("SignedIn").Emit(ev => ev.Properties.Set(email, "a@b.c"));
            using (var op = tf.Operation("Signing").New())
            {
                op.Properties.Set(email, "a@b.c");
            }

            var items = MemoryOutlet.Items.ToList();
            // Each item reaches memory twice in a row, and the chain holding drop adds no record.
            Assert.Equal(new[] { "SignedIn", "SignedIn", "Signing", "Signing" }, items.Select(item => item.Name));
            foreach (var pair in new[] { items.Take(2), items.Skip(2) })
            {
                // The first of each pair has no Email key, and the second has the value under the
                // key without its prefix.
                Assert.Equal(new[] { false, true }, pair.Select(item => item.Properties.PropertyKeys.Contains("Email")));
                Assert.Equal("a@b.c", TelemetryClientTests.Value(pair.Last(), "Email"));
                Assert.DoesNotContain(pair, item => item.Properties.PropertyKeys.Contains(Tags.PIITag + "Email"));
            }
        }

        [Fact]
        public void OutletCombinators()
        {
            var client = TelemetryClientTests.MemoryClient();
            using (client.StartOperation(new TelemetryOperation { Name = "Outer" }))
            {
                client.TrackEvent(new TelemetryEvent { Name = "Tick" });
                client.StartOperation(new TelemetryOperation { Name = "Inner" }).Dispose();
            }
            var outer = MemoryOutlet.Items.OfType<IOperation>().Last();
            var sent = new List<string>();
            Outlet<IOperation> toList = op => sent.Add(op.Name);

            // The expected order shows the operation first, then its events, then its child
            // operations.
            BootstrapOutlets.ComposeOutlets(toList, ev => sent.Add(ev.Name))(outer);
            Assert.Equal(new[] { "Outer", "Tick", "Inner" }, sent);

            sent.Clear();
            // Odds are a percentage: 0 sends nothing and 100 sends the item, while a value outside
            // 0 to 100 throws when the outlet is built, not when called.
            BootstrapOutlets.SampledFixedOdds(toList, 0)(outer);
            BootstrapOutlets.SampledFixedOdds(toList, 100)(outer);
            Assert.Equal(new[] { "Outer" }, sent);
            Assert.Throws<TelemetryException>(() => BootstrapOutlets.SampledFixedOdds(toList, 100.5));
            Assert.Throws<TelemetryException>(() => BootstrapOutlets.SampledFixedOdds(toList, -1));

            using (var done = new ManualResetEventSlim())
            {
                var caller = Thread.CurrentThread.ManagedThreadId;
                var worker = 0;
                var background = BootstrapOutlets.BackgroundThreaded();
                // A throwing action is queued first, and the next action is still expected to run
                // after it.
                background(() => throw new InvalidOperationException("append failed"));
                BootstrapOutlets.OnBackground<IOperation>(background, op => { worker = Thread.CurrentThread.ManagedThreadId; done.Set(); })(outer);
                Assert.True(done.Wait(5000));
                // The wait is capped at five seconds, and the work must have run on a thread other
                // than the caller's.
                Assert.NotEqual(caller, worker);
            }

            sent.Clear();
            var scoped = new ScopedOutlet<string>();
            using (scoped.PushOutlet(name => sent.Add("outer " + name)))
            {
                // While both are pushed only the innermost receives; disposing it restores the
                // outer one.
                using (scoped.PushOutlet(name => sent.Add("inner " + name)))
                {
                    scoped.Push("a");
                }
                scoped.Push("b");
            }
            Assert.Equal(new[] { "inner a", "outer b" }, sent);

            var memory = new MemoryOutlet();
            // From these four forwarding calls the assertion expects one copy of the operation and
            // one of the event, with none of the client's earlier records left.
            memory.SendOperationToNextOutlet(memory, outer);
            new NullOutlet().SendOperationToNextOutlet(memory, outer);
            memory.SendEventToNextOutlet(memory, outer.Events.Single());
            new NullOutlet().SendEventToNextOutlet(memory, outer.Events.Single());
            Assert.Equal(new ITelemetry[] { outer, outer.Events.Single() }, MemoryOutlet.Items);
        }
    }
}
