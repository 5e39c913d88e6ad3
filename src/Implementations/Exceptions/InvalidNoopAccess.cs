/*
 * Internal TelemetryException subclass with no members; only its type distinguishes it.
 */
using TelemetryClient.Contracts.Exceptions;

namespace TelemetryClient.Implementations.Exceptions {
    class InvalidNoopAccess : TelemetryException { }
}
