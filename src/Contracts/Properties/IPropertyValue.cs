namespace TelemetryClient.Contracts.Properties
{
    /// <summary> A value held in a property store. </summary>
    public interface IPropertyValue
    {
        object RawValue { get; }
    }

    /// <summary> A value of type T held in a property store. </summary>
    public interface IPropertyValue<T> : IPropertyValue
    {
        T Value { get; }
    }
}
