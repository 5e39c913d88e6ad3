/*
 * Provides extension methods that set and read a WasProcessedByOtel flag on the property store of
 * an operation or event. Both methods cast the store to the concrete PropertyStore, so they need
 * that implementation. Telemetry that is neither an IOperation nor an IEvent is never marked and
 * always reads as false.
 */
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Store;
using TelemetryClient.Implementations.Properties;

namespace TelemetryClient.OpenTelemetry;

internal static class OtelMarker
{
    internal static void MarkAsProcessedByOpenTelemetry(this ITelemetry telemetry)
    {
        void MarkProccessedByOpenTelemetry(IPropertyStore properties)
        {
            var propertyStore = (PropertyStore)properties;
            propertyStore.WasProcessedByOtel = true;
        }

        // Operations are tested first, and the return stops an object that is both an operation
        // and an event from being marked twice.
        if (telemetry is IOperation operation)
        {
            MarkProccessedByOpenTelemetry(operation.Properties);
            return;
        }

        if (telemetry is IEvent eventMessage)
        {
            MarkProccessedByOpenTelemetry(eventMessage.Properties);
        }
    }

    internal static bool WasProccessedByOpenTelemetry(this ITelemetry telemetry)
    {
        bool WasProcessedByOtel(IPropertyStore propertyStore)
        {
            var properties = (PropertyStore)propertyStore;
            return properties.WasProcessedByOtel;
        }

        // The result is true if the store seen through either interface carries the flag.
        if (telemetry is IOperation operation && WasProcessedByOtel(operation.Properties))
        {
            return true;
        }

        if (telemetry is IEvent eventMessage && WasProcessedByOtel(eventMessage.Properties))
        {
            return true;
        }

        return false;
    }
}
