/*
 * Serializes a value of type T to a JSON token with the shared resolver's serializer and writes it
 * into a property store. It is written either whole under the given key or, when inline, as one
 * entry per top-level member. The object overload only checks the runtime type and forwards.
 */
using Newtonsoft.Json.Linq;
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Exceptions;
using TelemetryClient.Contracts.Store;
using TelemetryClient.Implementations.Flatteners.Helpers;
using TelemetryClient.Implementations.Properties;
using TelemetryClient.Util;

namespace TelemetryClient.Implementations.Flatteners
{
    public class JsFlattener<T> : IValueFlattener<T>
    {
        private bool Inline { get; }

        public JsFlattener()
        {
            
        }
        
        /// <summary>
        /// A call with no argument binds to the parameterless constructor instead, which also
        /// leaves Inline false.
        /// </summary>
        public JsFlattener(bool inline = false)
        {
            Inline = inline;
        }
        
        private JToken Convert(T value)
        {
            return JToken.FromObject(value, TelemetryClientContractResolver.Serializer);
        }

        public void Flatten(IPropertyStore store, string key, T value)
        {
            var jToken = Convert(value);
            
            if (!Inline)
            {
                store[key] = new JsValue(jToken);
            }
            else
            {
                (jToken as JObject ?? throw new TelemetryException()).Properties().ForEach(p =>
                {
                    store[p.Name] = new JsValue(p.Value);
                });
            }
        }

        public void Flatten(IPropertyStore store, string key, object value)
        {
            if (value is T tValue)
            {
                Flatten(store, key, tValue);
            }
            else
            {
                throw new TelemetryException();
            }
        }
    }
}
