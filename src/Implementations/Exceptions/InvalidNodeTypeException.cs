/*
 * An internal TelemetryException subclass that declares no members of its own.
 */
using TelemetryClient.Contracts.Exceptions;

namespace TelemetryClient.Implementations.Exceptions {
    class InvalidNodeTypeException : TelemetryException { }
}
