/*
 * Declares a TelemetryAttribute subclass that adds no members of its own.
 */
using TelemetryClient.Contracts.Attributes;

namespace TelemetryClient.Attributes {
    public class TelemetryEventAttribute : TelemetryAttribute {
    }
}
