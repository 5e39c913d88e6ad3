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
    public class Outlet <TAction>
    {
        private readonly Action<TAction> _pushAction;

        /// <summary> Use this property to specify what happens when data is pushed. </summary>
        /// <param name="pushAction">Define an action(a method that receives a TAction instance)</param>
        public Outlet(Action<TAction> pushAction)
        {
            _pushAction=pushAction;
        }

        /// <summary> Contract used by managemnet code to activate an outlet. </summary>
        /// <param name="telemetry"> The telemetry that has to be send to the outlet. </param>
        /// <remarks> It has no return. </remarks>
        public void Invoke(TAction telemetry)
        {
            _pushAction.Invoke(telemetry);
        }

        /// <summary> This is a useful helper to link actions</summary>
        /// <param name="funcToAppend">The event/action that has to be executed after(seqenced).</param>
        /// <remarks> Builds an access point for link events.</remarks>
        public static Outlet<TAction> operator + (Outlet<TAction> outlet, Action<TAction> funcToAppend)
        {
            return new Outlet<TAction>(telemetry =>
            {
                outlet.Invoke(telemetry);
                funcToAppend.Invoke(telemetry);
            });
        }
    }
}
