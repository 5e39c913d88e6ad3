namespace TelemetryClient.Contracts.Model
{
    /// <summary> Defines constant data for the model assembly. </summary>
    public class Constants
    {
        #region Base Event Types

        /// <summary> Holds the value of FlushEvent type for an event. </summary>
        public const string FlushEvent = "FlushEvent";

        #endregion
    }
}
