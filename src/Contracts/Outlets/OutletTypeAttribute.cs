using System;

namespace TelemetryClient.Contracts.Outlets
{
    /// <summary> Names the outlet class that a configuration class configures. </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class OutletTypeAttribute : Attribute
    {
        public Type OutletType { get; }

        public OutletTypeAttribute(Type outletType)
        {
            OutletType = outletType;
        }
    }
}
