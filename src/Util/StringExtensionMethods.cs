/*
 * Looks up types by full name across loaded assemblies, creates default instances of them, and
 * hashes strings to Base64 SHA-256 text.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using TelemetryClient.Contracts.Exceptions;

namespace TelemetryClient.Util
{
    public static class StringExtensionMethods
    {
        public static Type TypeLookup(this string fullName)
        {
            // Assemblies are searched in load order and the first match wins. TelemetryException
            // is thrown when no assembly has the type.
            return AppDomain.CurrentDomain.GetAssemblies()
                    .Select(asm => asm.GetType(fullName))
                    .FirstOrDefault(t => t != null)
                ?? throw new TelemetryException();
        }
        public static T DefaultInstance<T>(this string fullName) where T : class
        {
            var type = fullName.TypeLookup();

            // Needs a public parameterless constructor. A result that is not a T throws
            // TelemetryException.
            return Activator.CreateInstance(type) as T ?? throw new TelemetryException();
        }
        
        public static string Sha256(this string input)
        {
            using (var sha256 = new SHA256CryptoServiceProvider())
            {
                var stringInBytes = Encoding.UTF8.GetBytes(input);
                var hashInBytes = sha256.ComputeHash(stringInBytes);

                // The 32-byte hash becomes 44 Base64 characters.
                return Convert.ToBase64String(hashInBytes);
            }
        }

        public static string HashOut(this string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                return  input.Sha256();
            }

            // Null and empty input are returned unchanged, so "" stays "" rather than becoming a
            // hash.
            return input;
        }
    }
}
