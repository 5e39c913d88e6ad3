using System.Collections.Generic;

namespace TelemetryClient.Contracts
{
    /// <summary> An operation that keeps the operations started inside it. </summary>
    public interface ITraceOperation : IOperation
    {
        IReadOnlyCollection<IOperation> Children { get; }
        void AddChild(IOperation child);
    }
}
