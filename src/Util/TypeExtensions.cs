using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using TelemetryClient.Contracts.Exceptions;

namespace TelemetryClient.Util
{
    public static class TypeExtensions
    {
        public const BindingFlags OwnTypeMembers =
            BindingFlags.NonPublic    // include externally invisible members
            | BindingFlags.Public    // include public members 
            | BindingFlags.Instance  // include instance members
            | BindingFlags.Static   // include class-level members
            ;
        
        /// <summary>
        /// Determines whether type is anonymous type.
        /// The only guaranteed way to do so is to test it's name which is 'random' and starts with
        /// '&lt;&gt;' or 'VB$' and has the CompilerGeneratedAttribute.
        /// </summary>
        public static bool IsAnonymous(this Type type)
        {
            if (type == null)
            {
                throw new TelemetryException();
            }

            if (Attribute.IsDefined(type, typeof(CompilerGeneratedAttribute), false)
                && type.IsGenericType
                && type.Name.Contains("AnonymousType"))
            {
                if (type.Name.StartsWith("<>") || type.Name.StartsWith("VB$"))
                {
                    if (type.Attributes.HasFlag(TypeAttributes.AnsiClass))
                        return true;
                }
            }

            return false;
        }
        
        /// <summary>
        ///     Obtains the object types ancestry.
        /// </summary>
        /// <param name="type">Object type for which parent types are to be returned</param>
        /// <returns>List of parent types</returns>
        public static IEnumerable<Type> GetInheritanceChain(this Type type)
        {
            var currentType = type;
            while (currentType != null)
            {
                yield return currentType;
                currentType = currentType.BaseType;
            }
        }
        
        public static IEnumerable<Type> GetComposingTypes(this Type type)
        {
            return type.GetInheritanceChain().Union(type.GetInterfaces());
        }
    }
}
