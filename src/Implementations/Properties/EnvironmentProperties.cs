using System;
using System.Security.Cryptography;
using System.Text;
using TelemetryClient.Contracts.Attributes;

namespace TelemetryClient.Implementations.Properties
{
    public class EnvironmentProperties
    {
        public static EnvironmentProperties Instance { get; } = new EnvironmentProperties
        {
            UserName = StableHash(Environment.UserName),
            MachineName = StableHash(Environment.MachineName),
            OSVersion = Environment.OSVersion.ToString(),
        };

        /// <summary>
        /// The first four bytes of the text's SHA-256 hash; unlike string.GetHashCode it is the same in every process.
        /// </summary>
        private static int StableHash(string text)
        {
            return BitConverter.ToInt32(SHA256.HashData(Encoding.UTF8.GetBytes(text)), 0);
        }
        
        [TelemetryProperty]
        public int UserName { get; set; }
        [TelemetryProperty]
        public int MachineName { get; set; }
        [TelemetryProperty]
        public string OSVersion { get; set; }
    }
}
