using System;

namespace TelemetryClient.Util
{
    public static class FunctionalExtensions
    {
        /// <summary>
        /// Applies a single parameter to a function. 
        /// 'Feeds' the function with the parameter, and returns the callback return value.
        /// </summary>
        public static R Feed<P, R>(this P param, Func<P, R> fn)
        {
            return fn(param);
        }
    }
}
