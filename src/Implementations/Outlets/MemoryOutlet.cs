/*
 * Keeps pushed telemetry in a process-wide queue, dropping the oldest items once the configured
 * maximum is exceeded. The queue is static, so every instance writes to the same one.
 */
using System.Collections.Concurrent;
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Implementations.Configuration.Model;
using TelemetryClient.Implementations.Configuration.Model.BuiltinOutlets;

namespace TelemetryClient.Implementations.Outlets
{
    public class MemoryOutlet: IOutlet
    {
        private readonly int _maxSize;
        public string Name => "Memory";

        public static ConcurrentQueue<ITelemetry> Items { get; private set; }

        public MemoryOutlet()
        {
            // Each new instance replaces the shared queue, discarding anything earlier instances
            // stored.
            Items = new ConcurrentQueue<ITelemetry>();
            _maxSize = int.MaxValue;
            PushOperation = new Outlet<IOperation>(Export);
            PushEvent = new Outlet<IEvent>(Export);
        }

        public MemoryOutlet(MemoryOutletConfiguration configuration)
            : this()
        {
            _maxSize = configuration.MaxElements ?? int.MaxValue;
        }

        public Outlet<IOperation> PushOperation { get; }
        public Outlet<IEvent> PushEvent { get; }

        public void Export<T>(T t)
        {
            // With a maximum of 3, a fourth item is enqueued and then the oldest one is dequeued,
            // leaving 3.
            Items.Enqueue(t as ITelemetry);
            while (Items.Count > _maxSize && Items.TryDequeue(out _));
        }
    }
}
