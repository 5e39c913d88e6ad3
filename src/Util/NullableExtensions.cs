namespace TelemetryClient.Util
{
    internal static class NullableExtensions
    {
        /// <summary>
        /// Used to extract a boolean value from possibly-null boolean.
        /// True iff !null and true
        /// </summary>
        public static bool ValueOrDefaultFalse(this bool? value)
        {
            return value.HasValue && value.Value;
        }
    }
}
