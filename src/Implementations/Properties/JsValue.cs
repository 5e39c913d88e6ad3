/*
 * Property value that wraps a Newtonsoft JSON token.
 */
using Newtonsoft.Json.Linq;

namespace TelemetryClient.Implementations.Properties
{
    internal class JsValue : PropertyValue<JToken>
    {
        public JsValue(JToken jsValue)
            : base(jsValue)
        {
        }
    }
}
