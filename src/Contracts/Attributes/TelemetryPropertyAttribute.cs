using System;

namespace TelemetryClient.Contracts.Attributes
{
    /// <summary> Renames a member in the record, or marks it sensitive so that only its hash is sent. </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class TelemetryPropertyAttribute : TelemetryAttribute
    {
        /// <summary> The key to use instead of the member name. </summary>
        public string Name { get; set; }
        /// <summary> When true the value is replaced by the SHA-256 hash of its text. </summary>
        public bool Sensitive { get; set; }
        public string StoreKey { get; set; }
    }
}
