using TelemetryClient.Contracts.Store;

namespace TelemetryClient.Contracts.Properties
{
    /// <summary> A named property that stores a value into a property store. </summary>
    public interface IProperty
    {
        string Name { get; }
        void Store(IPropertyStore store, object value);
    }

    /// <summary> A named property for values of type T. </summary>
    public interface IProperty<T> : IProperty
    {
        void Store(IPropertyStore store, T value);
    }
}
