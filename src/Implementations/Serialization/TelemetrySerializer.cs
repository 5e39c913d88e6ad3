/*
 * Writes telemetry to JSON and reads it back, embedding full type names so that the concrete types
 * can be restored. On reading, a binder admits only this library's types and the generic
 * collections and strings built from them. Any read failure surfaces as a TelemetryException
 * wrapping the original error.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Exceptions;
using TelemetryClient.Contracts.Properties;
using TelemetryClient.Implementations.Properties;

namespace TelemetryClient.Implementations.Serialization
{
    public class TelemetrySerializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            TypeNameHandling = TypeNameHandling.All,
            Formatting = Formatting.Indented,
            DateParseHandling = DateParseHandling.DateTimeOffset,
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            SerializationBinder = new TelemetryTypesBinder(),
        };

        public string Serialize(ITelemetry telemetry)
        {
            return JsonConvert.SerializeObject(telemetry, Settings);
        }

        public ITelemetry Deserialize(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<ITelemetry>(json, Settings);
            }
            catch (Exception e)
            {
                // Wrapping the error gives callers one exception type for binder refusals as well
                // as malformed JSON.
                throw new TelemetryException("Error deserializing telemetry object.", e);
            }
        }

        /// <summary>
        /// Binds only the type names that telemetry is written with: this library's types, and the
        /// generic collections of them and of strings. Any other type named in the JSON is refused.
        /// </summary>
        private class TelemetryTypesBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The base binder resolves the name first, and only then is the resolved type
                // checked.
                var type = base.BindToType(assemblyName, typeName);
                if (!IsTelemetryType(type))
                {
                    throw new JsonSerializationException($"Type {typeName} is not a telemetry type.");
                }
                return type;
            }

            private static bool IsTelemetryType(Type type)
            {
                // The check recurses into generic arguments. List<string> passes, because the list
                // is a System.Collections generic and string passes. A non-generic library type
                // has no arguments, so it passes on its assembly alone.
                return (type.Assembly == typeof(ITelemetry).Assembly
                        || type == typeof(string)
                        || type.IsGenericType && type.Namespace.StartsWith("System.Collections"))
                       && type.GetGenericArguments().All(IsTelemetryType);
            }
        }
    }
}
