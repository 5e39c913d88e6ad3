/*
 * A property whose value comes from a stored provider, called anew each time the property is
 * stored.
 */
using System;
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Properties;
using TelemetryClient.Contracts.Store;
using TelemetryClient.Implementations.Flatteners;

namespace TelemetryClient.Implementations.Properties
{
    public class ImplicitProperty<T> : Property<T>, IImplicitProperty<T>
    {
        public Func<T> ImplicitProvider { get; set; }
        
        public ImplicitProperty(string name, Func<T> provider, IValueFlattener<T> flattener)
            :base(name, flattener)
        {
            ImplicitProvider = provider;
        }

        /// <summary>
        /// Without a flattener, a JsFlattener is made with the given inline flag.
        /// </summary>
        public ImplicitProperty(string name, Func<T> provider, bool inline = false) 
            : this(name, provider, new JsFlattener<T>(inline))
        {}
        
        public void Store(IPropertyStore store)
        {
            // The provider runs now, so each store gets the value current at this call.
            Store(store, ImplicitProvider());
        }
    }
}
