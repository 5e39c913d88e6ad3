namespace TelemetryClient.Contracts
{
    /// <summary> Base of an application's events; the members of a derived class become its properties. </summary>
    public class TelemetryEvent
    {
        /// <summary> The event name; the class name unless set. </summary>
        public string Name { get; set; }
        /// <summary> The container to use; null for the default one. </summary>
        public string Container { get; set; }

        public TelemetryEvent()
        {
            Name = GetType().Name;
        }
    }
}
