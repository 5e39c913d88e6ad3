using System;
using TelemetryClient.Contracts.Attributes;

namespace TelemetryClient.Implementations.Properties
{
    public class EnvironmentProperties
    {
        public static EnvironmentProperties Instance { get; } = new EnvironmentProperties
        {
            UserName = Environment.UserName.GetHashCode(),
            MachineName = Environment.MachineName.GetHashCode(),
            OSVersion = Environment.OSVersion.ToString(),
        };
        
        [TelemetryProperty]
        public int UserName { get; set; }
        [TelemetryProperty]
        public int MachineName { get; set; }
        [TelemetryProperty]
        public string OSVersion { get; set; }
    }
}
