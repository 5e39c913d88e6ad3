/*
 * Wraps a string key that must be non-empty, with implicit conversions to and from string.
 */
using System;

namespace TelemetryClient.Implementations
{
    public readonly struct StoreKey
    {
        public string Key { get; }
        private StoreKey(string key)
        {
            Key = key;
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
        
        public static implicit operator StoreKey(string key)
        {
            // Null or empty strings are refused at conversion, so a key built from a string always
            // holds text.
            if (!string.IsNullOrEmpty(key))
                return new StoreKey(key);

            throw new ArgumentException(message: "message", paramName: nameof(key));
        }

        /// <summary>
        /// The in parameter passes the struct by reference.
        /// </summary>
        public static implicit operator string(in StoreKey key) => key.Key;
    }
}
