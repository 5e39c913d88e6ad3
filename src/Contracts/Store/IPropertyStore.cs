using System.Collections.Generic;
using TelemetryClient.Contracts.Properties;

namespace TelemetryClient.Contracts.Store
{
    /// <summary> The properties of an operation or event, by key. </summary>
    public interface IPropertyStore
    {
        IPropertyValue this[string attrName] { get; set; }
        IEnumerable<string> PropertyKeys { get; }
        IPropertyStore Set<TValue>(IProperty<TValue> property, TValue value);
        IPropertyStore Set(IProperty property, object value);
        void RemovePropertyByKey(string key);
        string ToJsonString();
    }
}
