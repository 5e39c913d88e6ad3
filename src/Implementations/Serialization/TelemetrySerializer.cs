using System;
using Newtonsoft.Json;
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
                throw new TelemetryException("Error deserializing telemetry object.", e);
            }
        }
    }
}
