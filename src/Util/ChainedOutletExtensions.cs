using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Outlets;

namespace TelemetryClient.Util
{
    /// <summary> This static contract defines the methods clean code for the composed outlet. </summary>
    public static class ChainedOutletExtensions
    {
        /// <summary> Calls the next outlet to send the telemetry to it. </summary>
        /// <param name="nextOutlet"> The next outlet which is going to receive the event. Initiated by the composed outlet. </param>
        /// <param name="currentEvent"></param>
        public static void SendEventToNextOutlet(this IOutlet outlet, IOutlet nextOutlet, IEvent currentEvent)
        {
            if (nextOutlet != null && nextOutlet != outlet)
            {
                nextOutlet.PushEvent.Invoke(currentEvent);
            }
        }

        /// <summary> Calls the next outlet to send the telemetry to it. </summary>
        /// <param name="nextOutlet"> The next outlet which is going to receive the operation. Initiated by the composed outlet. </param>
        /// <param name="currentOperation">The operation instance</param>
        public static void SendOperationToNextOutlet(this IOutlet outlet, IOutlet nextOutlet, IOperation currentOperation)
        {
            if (nextOutlet != null && nextOutlet != outlet)
            {
                nextOutlet.PushOperation.Invoke(currentOperation);
            }
        }
    }
}
