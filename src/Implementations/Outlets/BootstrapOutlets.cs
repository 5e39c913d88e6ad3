/*
 * Builds the outlet delegates and the JSON shape of telemetry that the concrete outlets share.
 * Operations and events are turned into nested dictionaries and then into a JObject. The
 * combinators wrap an outlet so that it walks an operation tree, samples items by chance, or hands
 * each item to a background queue. FileOutlet chains BackgroundThreaded and OnBackground, and the
 * console and file outlets both rely on the JSON transform.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks.Dataflow;
using Newtonsoft.Json.Linq;
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Exceptions;
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Contracts.Store;
using TelemetryClient.Implementations.Operations;
using TelemetryClient.Util;
using Event = TelemetryClient.Implementations.Event;
using Logger = TelemetryClient.Implementations.Logging.Logger;

namespace TelemetryClient.Implementations.Outlets
{
    public static class BootstrapOutlets
    {
        /// <summary>
        /// Each thread gets its own Random, because System.Random must not be shared across
        /// threads. The property creates it lazily, because a field initializer would run on only
        /// one thread.
        /// </summary>
        [System.ThreadStatic]
        private static System.Random _rngState;

        private static System.Random RngState => _rngState ?? (_rngState = new System.Random());
        
        private static Dictionary<string, object> ToDictionary(IPropertyStore propertyStore)
        {
            return propertyStore.PropertyKeys.ToDictionary(
                key => key,
                key => propertyStore[key].RawValue);
        }
        /// <summary>
        /// Recurses into child operations, so the whole tree becomes one nested dictionary. OfType
        /// keeps only concrete Event and Operation instances.
        /// </summary>
        private static IDictionary<string, object> ToDictionary(Operation operation)
        {
            return new Dictionary<string, object>
            {
                {"Name", operation.Name},
                {"Success", operation.Success},
                {"StartTimestamp", operation.StartTimestamp},
                {"EndTimestamp", operation.EndTimestamp},
                {"TraceId", operation.TraceId},
                {"Properties", ToDictionary(operation.Properties)},
                {"Events", operation.Events.OfType<Event>().Select(ToDictionary).ToList()},
                {"Children", operation.Children.OfType<Operation>().Select(ToDictionary).ToList()}
            };
        }

        private static IDictionary<string, object> ToDictionary(Event evt)
        {
            return new Dictionary<string, object>
            {
                {"Name", evt.Name},
                {"Timestamp", evt.Timestamp},
                {"TraceId", evt.TraceId},
                {"Properties", ToDictionary(evt.Properties)}
            };
        }        

        public static JObject TransformTelemetryToJObject<T>(T t)
        {
            // Operation is tested before Event. Any other value becomes an empty JSON object.
            switch (t)
            {
                case Operation op:
                    return JObject.FromObject(ToDictionary(op));
                case Event evt:
                    return JObject.FromObject(ToDictionary(evt));
                default:
                    return JObject.FromObject(new { });
            }
        }

        public static Outlet<IOperation> ComposeOutlets(Outlet<IOperation> operationOutlet, Outlet<IEvent> eventOutlet)
        {
            // Walks the tree depth first: each operation is pushed before its own events, and a
            // trace operation's children follow afterwards.
            return (op) =>
            {
                operationOutlet(op);
                op.Events.ForEach(eventOutlet.Invoke);

                if (op is ITraceOperation traceOperation)
                {
                    traceOperation.Children.ForEach(ComposeOutlets(operationOutlet, eventOutlet).Invoke);
                }
            };
        }

        public static Outlet<T> SampledFixedOdds<T>(Outlet<T> outlet, double percentage)
        {
            // Rejected when the outlet is built, not on each item; for example, 150 throws here.
            if (0 > percentage || percentage > 100)
            {
                throw new TelemetryException();
            }

            // For example, 25 gives 0.25, so about one item in four passes. NextDouble is below 1,
            // so 100 passes every item and 0 passes none.
            var rate = percentage / 100;
            
             return item =>
                 {
                     if (RngState.NextDouble() < rate)
                     {
                         outlet(item);
                     }
                 };
        }

        public static Outlet<System.Action> BackgroundThreaded(int maxDegreeOfParallelism = 1, int boundedCapacity = 500)
        {
            // With the default parallelism of 1, actions run one at a time in the order they were
            // sent.
            var options = new ExecutionDataflowBlockOptions
            {
                BoundedCapacity = boundedCapacity,
                MaxDegreeOfParallelism = maxDegreeOfParallelism,
                TaskScheduler = System.Threading.Tasks.TaskScheduler.Default
            };
            var actionBlock = new ActionBlock<System.Action>(action =>
            {
                // A failing action is logged, so that it does not fault the block for the actions after it.
                try
                {
                    action();
                }
                catch (System.Exception e)
                {
                    Logger.Instance.Error($"[BackgroundThreaded] - caught exception {e}");
                }
            },options);
            // The caller does not wait for the action to be accepted or run.
            return (action) => { actionBlock.SendAsync(action); };
        }

        public static  Outlet<T> OnBackground<T>(Outlet<System.Action> backgroundWorker,  Outlet<T> outlet)
        {
            // The item is captured in a closure, so the wrapped outlet runs later on the worker
            // with that same item.
            return (t =>
            {
                backgroundWorker(() => outlet(t));
            });
        }


    }
}
