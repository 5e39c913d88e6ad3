using System;

namespace TelemetryClient.Contracts.Attributes
{
    /// <summary> Base of the library's attributes. </summary>
    public abstract class TelemetryAttribute : Attribute
    {
    }
}
