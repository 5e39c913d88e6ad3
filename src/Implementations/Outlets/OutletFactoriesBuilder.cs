/*
 * Turns outlet configurations into a map from configuration name to a lazily built outlet. The
 * outlet type for each configuration comes from its single OutletType attribute. An outlet is
 * constructed only when its Lazy is first read.
 */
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
            // The lambdas capture the outlets variable, which is assigned this dictionary before
            // any Lazy can run, so the accessor sees every outlet. Duplicate configuration names
            // make ToDictionary throw.
            return outlets = outletConfigurations.ToDictionary(outletConfig => outletConfig.Name,
                outletConfig => new Lazy<IOutlet>(() =>
                {
                    var outletType = configToOutletMappings[outletConfig.GetType()];
                    // An outlet that takes an accessor, such as ComposedOutlet, finds the other outlets by name through it.
                    var accessorConstructor = outletType.GetConstructor(new[] {outletConfig.GetType(), typeof(IOutletConstructionAccessor)});
                    // The accessor constructor is preferred. Only when the outlet type lacks one
                    // is the constructor taking just the configuration used.
                    return (IOutlet) (accessorConstructor?.Invoke(new object[] {outletConfig, new OutletConstructionAccessor(outlets)})
                        ?? outletType.GetConstructor(new[] {outletConfig.GetType()}).Invoke(new object[] {outletConfig}));
                }, false));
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
