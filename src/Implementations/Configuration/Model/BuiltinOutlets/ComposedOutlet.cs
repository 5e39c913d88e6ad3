/*
 * Builds an outlet that fans each event or operation out to several chains of other outlets, all
 * described by one configuration string. The Pipeline text is split on ',' or ';' into chains, and
 * each chain is split on '|' into outlet names, which the construction accessor resolves on the
 * first push. Every push clones the telemetry once per chain. Within a chain, that one clone
 * passes from outlet to outlet in order until one of them marks it dropped.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Implementations.Outlets;

namespace TelemetryClient.Implementations.Configuration.Model.BuiltinOutlets
{
    /// <summary> This config defines the configuration properties for a composed outlet. </summary>
    [OutletType(typeof(ComposedOutlet))]
    public class ComposedOutletConfiguration : OutletConfiguration
    {
        /// <summary>
        /// The pipeline used by the ComposedOutlet to push the telemetry after the internal manipulations are done.
        /// </summary>
        public string Pipeline { get; set; }
    }

    /// <summary> A built-in outlet type that can delegate events and operations to other outlets using pipelines of outlets. </summary>
    public class ComposedOutlet : IOutlet
    {
        private readonly IOutletConstructionAccessor _constructionAccessor;

        public ComposedOutlet(ComposedOutletConfiguration outletConfiguration, IOutletConstructionAccessor constructionAccessor)
        {
            _constructionAccessor = constructionAccessor;

            Name = !string.IsNullOrEmpty(outletConfiguration.Name)
                ? outletConfiguration.Name
                : "ComposedOutlet - " + outletConfiguration.Pipeline;

            // Lazy defers the name lookups until the first push, so the constructor never calls
            // the accessor. For example, "A|B;C" becomes the chains [A, B] and [C]. Names are used
            // exactly as split, with no trimming.
            var outletsPipeline = new Lazy<List<List<IOutlet>>>(
                () => outletConfiguration.Pipeline.Split(',', ';').Select(chainedOutletsNames => GetOutletsChain(chainedOutletsNames)).ToList());

            // Each chain gets its own clone, so a drop or property change made in one chain does
            // not reach the other chains or the caller's object.
            PushOperation = new Outlet<IOperation>(
                operation =>
                { outletsPipeline.Value.ForEach(outletChain => SendOperationToChain(operation.Clone() as Operations.Operation, outletChain)); });

            PushEvent = new Outlet<IEvent>(@event => { outletsPipeline.Value.ForEach(outletChain => SendEventToChain(@event.Clone() as Event, outletChain)); });
        }

        private void SendEventToChain(Event @event, List<IOutlet> outletChain)
        {
            foreach (var chainedOutlet in outletChain)
            {
                // The check runs before every outlet, so an outlet that sets IsDropped stops the
                // rest of its own chain, while other chains still run on their own clones.
                if (@event.IsDropped)
                {
                    break;
                }

                chainedOutlet.PushEvent.Invoke(@event);
            }
        }

        private void SendOperationToChain(Operations.Operation operation, List<IOutlet> outletChain)
        {
            foreach (var chainedOutlet in outletChain)
            {
                if (operation.IsDropped)
                {
                    break;
                }

                chainedOutlet.PushOperation.Invoke(operation);
            }
        }

        /// <summary>
        /// Keeps the '|' order, so the outlets in a chain are called left to right.
        /// </summary>
        private List<IOutlet> GetOutletsChain(string chainedOutletsNames) => chainedOutletsNames.Split('|')
            .Select(outletName => _constructionAccessor.GetOutletByName(outletName)).ToList();

        public string Name { get; private set; }

        public Outlet<IOperation> PushOperation { get; private set; }

        public Outlet<IEvent> PushEvent { get; private set; }
    }
}
