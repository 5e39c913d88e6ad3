namespace TelemetryClient.Implementations.Flatteners.Helpers
{
    /// <summary> Defines the markers used for property keys. </summary>
    public static class Tags
    {
        /// <summary> Marks a property key which holds personal data. </summary>
        public const string PIITag = "<PII>_";
    }
}
