/*
 * Serializes any value with the shared resolver's serializer and stores the whole JSON token under
 * the given key, with no inline mode and no type check.
 */
using Newtonsoft.Json.Linq;
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Store;
using TelemetryClient.Implementations.Flatteners.Helpers;
using TelemetryClient.Implementations.Properties;

namespace TelemetryClient.Implementations.Flatteners
{
    public class JsFlattner : IValueFlattener
    {
        public void Flatten(IPropertyStore store, string key, object value)
        {
            var jsValue = new JsValue(JToken.FromObject(value, TelemetryClientContractResolver.Serializer));
            store[key] = jsValue;
        }
    }
}
