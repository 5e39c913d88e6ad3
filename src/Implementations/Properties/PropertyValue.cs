/*
 * Holds a single typed property value and exposes it as a raw object for serialization and JSON
 * conversion.
 */
using System;
using Newtonsoft.Json;
using TelemetryClient.Contracts.Properties;

namespace TelemetryClient.Implementations.Properties
{
    public class PropertyValue<T>: IPropertyValue<T>
    {
        [JsonProperty]
        public Type Type => typeof(T);
        [JsonProperty]
        public T Value { get; private set; }

        public static implicit operator T(PropertyValue<T> value) => value.Value;

        public PropertyValue(T value)
        {
            Value = value;
        }

        public object RawValue => Value;

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
