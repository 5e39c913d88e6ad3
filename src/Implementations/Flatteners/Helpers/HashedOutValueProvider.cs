using Newtonsoft.Json.Serialization;
using TelemetryClient.Contracts.Exceptions;
using TelemetryClient.Util;

namespace TelemetryClient.Implementations.Flatteners.Helpers
{
    /// <summary>
    /// Makes serialisation emit a hashed string in place of the real value. Read-only.
    /// </summary>
    internal class HashedOutValueProvider : IValueProvider
    {
        private readonly IValueProvider _baseProvider;

        internal HashedOutValueProvider(IValueProvider baseProvider)
        {
            _baseProvider = baseProvider;
           
        }

        public object GetValue(object target)
        {
            // The value is turned into text with ToString before hashing; a null value stays null.
            return _baseProvider.GetValue(target)?.ToString().HashOut();
        }

        public void SetValue(object target, object value)
        {
            // Sensitive values cannot be deserialised back.
            throw new TelemetryException();
        }
    }
}
