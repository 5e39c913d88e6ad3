/*
 * Receives telemetry as JSON strings from the executor, deserializes them and replays events and
 * operations onto OpenTelemetry activities. Send returns false only when deserialization throws a
 * TelemetryException. Disabled, blank or unrecognized input still returns true.
 */
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Exceptions;
using TelemetryClient.Implementations.Serialization;
using UiPath.OpenTelemetry;

namespace TelemetryClient.OpenTelemetry
{
    internal class TelemetryClientProxy
    {
        /// <summary>
        /// Static, so all proxy instances share one serializer.
        /// </summary>
        static TelemetrySerializer _telemetrySerializer = new TelemetrySerializer();

        private readonly OtelTelemetryProxyOptions _config;
        private readonly bool _isEnabled;

        public TelemetryClientProxy(OtelTelemetryProxyOptions? options = null)
        {
            _config = options ?? new OtelTelemetryProxyOptions();
            // IsEnabled is read once here, so later changes to the options object do not affect
            // this proxy. BeforeDeserialize is still read on every call.
            _isEnabled = _config.IsEnabled;
        }

        /// <remarks>
        /// This method must be threadsafe, since it's invoked by the Python side.
        ///
        /// DO NOT CHANGE THIS SIGNATURE, UNLESS YOU WANT TO BREAK PYTHON/RUST EXECUTOR.
        /// </remarks>

        public bool Send(string telemetry)
        {
            if (!_isEnabled || IsAlreadyProcessedWithOtel(telemetry))
            {
                // We do not treat this case as an error and returning `true`.
                return true;
            }

            ITelemetry telemetryObject;
            try
            {
                // If there is no BeforeDeserialize hook, or the hook returns null, the original
                // string is used.
                var jsonOfTelemetryToBeUsed = _config.BeforeDeserialize?.Invoke(telemetry) ?? telemetry;
                telemetryObject = _telemetrySerializer.Deserialize(jsonOfTelemetryToBeUsed);
            }
            catch (TelemetryException e)
            {
                e.Trace();
                return false;
            }

            if (telemetryObject is IEvent telemetryEvent)
            {
                TelemetryClientToOtelHelper.TrackEvent(telemetryEvent);
            }
            else if (telemetryObject is IOperation operation)
            {
                // The operation is replayed in full: the activity starts at the operation's
                // StartTimestamp and is ended right away by the sync call.
                var activity = TelemetryClientToOtelHelper.StartActivity(operation);
                TelemetryClientToOtelHelper.SyncActivityFromOperationBeforeCollect(operation, activity);
            }

            return true;
        }

        private bool IsAlreadyProcessedWithOtel(string telemetry)
        {
            // Only null, empty or whitespace strings count as already processed.
            return string.IsNullOrWhiteSpace(telemetry);
        }
    }
}
