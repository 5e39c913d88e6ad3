using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using TelemetryClient.Implementations.Properties;
using TelemetryClient.Implementations.Serialization;
using UiPath.OpenTelemetry;

namespace TelemetryClient.OpenTelemetry
{
    /// <summary>
    /// These options can be passed to the proxy which handles operation/event telemetry coming from the executor and sent to
    /// OpenTelemetry for processing and export.
    /// </summary>
    public class OtelTelemetryProxyOptions
    {
        /// <summary>
        /// The option which enables or disables the handling of telemetry requests coming from TelemetryClient:
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Allows to manipulate the serialized/raw string (in JSON) before it's converted to ITelemetry type.
        /// </summary>
        /// <remarks>
        /// It useful only for integration or unit testing. For example:
        /// - To simulate certain OS to be reproduced on different machines.
        /// - To test the mapping logic over certain serialized JSON sequence of predictable telemetry.
        /// </remarks>
        public Func<string, string?>? BeforeDeserialize { get; set; } = OverrideOSVersion;

        private static string OverrideOSVersion(string telemetry)
        {

            if (!UiPath.OpenTelemetry.RuntimeChecker.IsNetFramework)
            {
                return telemetry;
            }

            try
            {
                telemetry = telemetry.Replace(JsonConvert.ToString(Environment.OSVersion.ToString()),
                    JsonConvert.ToString(EnvironmentProperties.Instance(distributed: false).OSVersion));
            }
            catch (Exception ex)
            {
                ex.Trace();
            }

            return telemetry;
        }
    }
}
