/*
 * Pairs a property name with a flattener that writes values into a property store under that name.
 * One class takes untyped values. The generic one takes typed values and can also accept untyped
 * ones.
 */
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Properties;
using TelemetryClient.Contracts.Store;

namespace TelemetryClient.Implementations.Properties
{
    public class Property:
        IProperty
    {
        private readonly IValueFlattener _flattner;

        public string Name { get; }
        
        public Property(string name, IValueFlattener flattener)
        {
            Name = name;
            _flattner = flattener;
        }
        
        public void Store(IPropertyStore store, object value)
        {
            // How the value becomes store entries under Name is left wholly to the flattener.
            _flattner.Flatten(store, Name, value);
        }
    }

    public class Property<TValue>:
        IProperty<TValue>
    {
        public string Name { get; }
        protected IValueFlattener<TValue> Flattener { get; }
        
        public Property(string name, IValueFlattener<TValue> flattener)
        {
            Name = name;
            Flattener = flattener;
        }
        
        public void Store(IPropertyStore store, TValue value)
        {
            Flattener.Flatten(store, Name, value);
        }

        /// <summary>
        /// The flattener must also implement the untyped IValueFlattener, otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        public void Store(IPropertyStore store, object value)
        {
            ((IValueFlattener)Flattener).Flatten(store, Name, value);
        }
    }
}
