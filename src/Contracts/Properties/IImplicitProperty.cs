using TelemetryClient.Contracts.Store;

namespace TelemetryClient.Contracts.Properties
{
    /// <summary> A property whose value comes from a provider, stored into every operation and event. </summary>
    public interface IImplicitProperty
    {
        void Store(IPropertyStore store);
    }

    /// <summary> An implicit property for values of type T. </summary>
    public interface IImplicitProperty<T> : IImplicitProperty, IProperty<T>
    {
    }
}
