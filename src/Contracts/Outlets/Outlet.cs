using System;

namespace TelemetryClient.Contracts.Outlets
{
    /// <summary> This contract defines the methods for a telemetry Outlet. </summary>
    public interface IOutlet
    {
        /// <summary> The name of the outlet, used for identification. </summary>
        public string Name { get;  }
        /// <summary> Use this action to push an operation into the outlet. </summary>
        /// <remarks> It has no return. </remarks>
        public Outlet<IOperation> PushOperation { get; }
        /// <summary> Use this action to push an event into the outlet. </summary>
        /// <remarks> It has no return. </remarks>
        public Outlet<IEvent> PushEvent { get; }
    }

    /// <summary> This contract defines the methods for a telemetry T Outlet. </summary>
    /// <param name="telemetry"> The telemetry that has to be send to the outlet. </param>
    public delegate void Outlet<TAction>(TAction telemetry);
}
