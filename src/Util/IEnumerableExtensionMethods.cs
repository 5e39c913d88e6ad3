/*
 * Adds a ForEach that calls an action on each item in order, enumerating the sequence once.
 */
using System;
using System.Collections.Generic;

namespace TelemetryClient.Util
{
    public static class IEnumerableExtensionMethods
    {
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> fn)
        {
            foreach (var item in enumerable)
            {
                // An exception stops the loop, so later items are skipped.
                fn(item);
            }
        }
    }
}
