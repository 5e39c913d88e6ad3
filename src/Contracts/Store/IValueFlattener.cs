namespace TelemetryClient.Contracts.Store
{
    /// <summary> Turns a value into one or more entries of a property store. </summary>
    public interface IValueFlattener
    {
        void Flatten(IPropertyStore store, string key, object value);
    }

    /// <summary> Turns a value of type T into one or more entries of a property store. </summary>
    public interface IValueFlattener<T> : IValueFlattener
    {
        void Flatten(IPropertyStore store, string key, T value);
    }
}
