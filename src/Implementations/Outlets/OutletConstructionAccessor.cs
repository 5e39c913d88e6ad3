using System;
using System.Collections.Generic;
using TelemetryClient.Contracts.Outlets;

namespace TelemetryClient.Implementations.Outlets
{
    /// <summary> Contract for an outlet construction accesor. </summary>
    public interface IOutletConstructionAccessor
    {
        /// <summary> Get a specific outlet by name. </summary>
        public IOutlet GetOutletByName(string name);
    }

    /// <summary> An accessor to the outlet construction/creatiion.</summary>
    public class OutletConstructionAccessor : IOutletConstructionAccessor
    {
        private readonly IReadOnlyDictionary<string, Lazy<IOutlet>> _outletFactories;

        public OutletConstructionAccessor(IReadOnlyDictionary<string, Lazy<IOutlet>> outletFactories)
        {
            _outletFactories = outletFactories;
        }

        public IOutlet GetOutletByName(string name)
        {
            return _outletFactories[name].Value;
        }
    }
}
