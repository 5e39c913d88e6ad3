/*
 * Exposes the Send method of a new TelemetryClientProxy with default options as a string-to-bool
 * callback.
 */
using System;
using TelemetryClient.Implementations.Serialization;
using UiPath.OpenTelemetry.Contracts;

namespace TelemetryClient.OpenTelemetry
{
    public static class ExecutorInternalHelper
    {
        public static Func<string, bool> GetProxyCallback() => new TelemetryClientProxy().Send;
    }
}
