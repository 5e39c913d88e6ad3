/*
 * Keeps the current operation per async flow in an AsyncLocal, so concurrent flows each see their
 * own. Removing an operation makes its parent current.
 */
using System.Threading;
using TelemetryClient.Contracts;

namespace TelemetryClient.Implementations.Operations
{
    public class Tracer
    {
        private static readonly AsyncLocal<IOperation> OperationStack = new AsyncLocal<IOperation>();

        public static IOperation CurrentOperation
        {
            get => OperationStack.Value;
            set => OperationStack.Value = value;
        }

        public static void RemoveOperation(IOperation operation)
        {
            CurrentOperation = operation.Parent;
        }
    }
}
