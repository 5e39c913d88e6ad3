/*
 * Decides which members of a type become JSON, and how, for the one shared serializer that the
 * flatteners use. GetSerializableMembers picks the properties. CreateProperty then renames and
 * hashes those marked with TelemetryPropertyAttribute. Only properties are returned, so fields are
 * never serialized through this resolver, even with a JsonProperty attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TelemetryClient.Contracts.Attributes;
using TelemetryClient.Contracts.Exceptions;
using TelemetryClient.Util;

namespace TelemetryClient.Implementations.Flatteners.Helpers
{
    public class TelemetryClientContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Built once, with a resolver of this same class. ReferenceLoopHandling.Ignore skips a
        /// value that is already being written higher up, instead of throwing.
        /// </summary>
        internal static readonly JsonSerializer Serializer = BuildStaticSerializer();

        private static readonly List<string> ExcludedProperties = new List<string>
        {
            "Name", "Container", "Success"
        };
        
        /// <summary>
        /// DeclaredOnly makes each type report only its own properties, private and static ones
        /// included, so walking the types lists an inherited property under its declaring type.
        /// </summary>
        private static readonly BindingFlags AllPropertyBindingFlags =
          BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | 
          BindingFlags.Instance | BindingFlags.DeclaredOnly;
        
        private static JsonSerializer BuildStaticSerializer()
        {
            var resolver = new TelemetryClientContractResolver();

            return JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = resolver,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var propertyInfo = member as PropertyInfo ?? throw new TelemetryException();
            // OptOut is passed whatever the caller asked for, so a property is kept unless it is
            // marked as ignored.
            var jsonProperty = base.CreateProperty(member, MemberSerialization.OptOut);

            var attribute = propertyInfo.GetCustomAttribute<TelemetryPropertyAttribute>();
            if (attribute == null)
            {
                return jsonProperty;
            }
            
            var name = attribute.Name ?? propertyInfo.Name;
            jsonProperty.PropertyName = name;
            // Forced so that a marked property with a non-public getter is still written.
            jsonProperty.Readable = true;

            if (attribute.Sensitive)
            {
                jsonProperty.ValueProvider = new HashedOutValueProvider(jsonProperty.ValueProvider);
                // The value is hashed as text when it is written, so the JSON type is declared as
                // string; an int 42, for example, becomes the hash of "42".
                jsonProperty.PropertyType = typeof(string);
            }

            return jsonProperty;
        }

        protected override List<MemberInfo> GetSerializableMembers(System.Type type)
        {
            Func<PropertyInfo, bool> InclusionPredicate()
            {
                // Anonymous types keep every property. Any other type drops properties named Name,
                // Container or Success.
                return type.IsAnonymous() ? (Func<PropertyInfo, bool>) IncludeAllPredicate 
                    : ExcludeKeyProperties;

                bool IncludeAllPredicate(PropertyInfo propertyInfo) => true;
                
                // Default predicate for all non anonymous types
                bool ExcludeKeyProperties(PropertyInfo propertyInfo) => !ExcludedProperties.Contains(propertyInfo.Name);
            }
            
            IEnumerable<PropertyInfo> GetAllDistinctProperties() => type.GetInterfaces().Union(type.GetInheritanceChain())
                .SelectMany(t => t.GetProperties(AllPropertyBindingFlags));

            return GetAllDistinctProperties().Where(InclusionPredicate()).Cast<MemberInfo>().ToList();
        }
    }
}
