/*
 * Thread-safe map from property key to value, with a copy constructor used for independent clones.
 * Set hands the value to the property, which writes its entries back through the indexer. An
 * exception from the property is logged and swallowed. ToJsonString serializes the raw values and
 * is what Event equality compares.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TelemetryClient.Contracts.Properties;
using TelemetryClient.Contracts.Store;
using TelemetryClient.Implementations.Logging;

namespace TelemetryClient.Implementations.Properties
{
    public class PropertyStore : IPropertyStore
    {
        [JsonProperty]
        private readonly ConcurrentDictionary<string, IPropertyValue> _attributeStore = new ConcurrentDictionary<string, IPropertyValue>();
        
        public PropertyStore()
        {
        }

        /// <summary> A store holding the same values as the given one. </summary>
        public PropertyStore(IPropertyStore properties)
        {
            // Copies entries one by one. The value objects are shared with the source, and later
            // additions or removals in either store do not affect the other.
            foreach (var key in properties.PropertyKeys)
            {
                _attributeStore[key] = properties[key];
            }
        }

        public IPropertyValue this[string attrName]
        {
            // A missing key throws KeyNotFoundException rather than returning null.
            get { return _attributeStore[attrName]; }
            // Overwrites an existing entry with the same key.
            set { _attributeStore[attrName] = value; }
        }

        public IEnumerable<string> PropertyKeys => _attributeStore.Keys;

        public IPropertyStore Set<TValue>(IProperty<TValue> property, TValue value)
        {
            try
            {
                // Returns this whether or not storing failed, so calls can be chained. Entries
                // written before an exception stay in the store.
                property.Store(this, value);
            }
            catch (System.Exception e)
            {
                Logger.Instance.Error($"[Property(\"{property.Name}\").Set<>] - caught exception {e}");
            }
            return this;
        }

        public IPropertyStore Set(IProperty property, object value)
        {
            try
            {
                property.Store(this, value);
            }
            catch (System.Exception e)
            {
                Logger.Instance.Error($"[Property(\"{property.Name}\").Set] - caught exception {e}");
            }
            return this;

        }

        public void RemovePropertyByKey(string key)
        {
            // Removing a key that is absent does nothing.
            _attributeStore.TryRemove(key, out _);
        }

        public string ToJsonString()
        {
            // The JSON has no whitespace. For example, one entry "a" with raw value 1 gives
            // {"a":1}.
            return JObject.FromObject(_attributeStore.ToDictionary(
                item => item.Key,
                item => _attributeStore[item.Key].RawValue
            )).ToString(Formatting.None);
        }
    }
}
