namespace TelemetryClient.Contracts
{
    /// <summary> Base of an application's operations; the members of a derived class become its properties. </summary>
    public class TelemetryOperation
    {
        /// <summary> The operation name; the class name unless set. </summary>
        public string Name { get; set; }
        /// <summary> The container to use; null for the default one. </summary>
        public string Container { get; set; }

        public TelemetryOperation()
        {
            Name = GetType().Name;
        }
    }
}
