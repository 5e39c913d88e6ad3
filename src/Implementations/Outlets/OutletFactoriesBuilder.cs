using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TelemetryClient.Contracts.Outlets;
using TelemetryClient.Implementations.Configuration.Model;
using TelemetryClient.Implementations.Operations;

namespace TelemetryClient.Implementations.Outlets
{
    public class OutletFactoriesBuilder
    {
        public IReadOnlyDictionary<string, Lazy<IOutlet>> Build(IEnumerable<OutletConfiguration> outletConfigurations)
        {
            var configToOutletMappings = BuildOutletConfigToOutletMapping(outletConfigurations);

            IReadOnlyDictionary<string, Lazy<IOutlet>> outlets = null;
            // An outlet that takes an accessor, such as ComposedOutlet, finds the other outlets by name through it.
            return outlets = outletConfigurations.ToDictionary(outletConfig => outletConfig.Name,
                outletConfig => new Lazy<IOutlet>(() => (IOutlet) (configToOutletMappings[outletConfig.GetType()]
                    .GetConstructor(new[] {outletConfig.GetType(), typeof(IOutletConstructionAccessor)})?.Invoke(new object[] {outletConfig, new OutletConstructionAccessor(outlets)})
                    ?? configToOutletMappings[outletConfig.GetType()]
                    .GetConstructor(new[] {outletConfig.GetType()}).Invoke(new object[] {outletConfig})), false));
        }
    
        private Dictionary<Type, Type> BuildOutletConfigToOutletMapping(IEnumerable<OutletConfiguration> outletConfigurations)
        {
            return outletConfigurations.Select(outletConfig => outletConfig.GetType()).Distinct().ToDictionary(
                configType => configType, 
                configType =>
                    configType.GetCustomAttributes<OutletTypeAttribute>(false).Single().OutletType);
        }
    }
}
