/*
 * Writes each message to Trace as one line, with its level upper-cased in brackets before the
 * text.
 */
using System.Diagnostics;

namespace TelemetryClient.Implementations.Logging
{
    internal class TraceLoggingProvider : ILoggingProvider
    {
        public void Write(LogLevel level, string message)
        {
            Trace.WriteLine($"[{level.ToString().ToUpper()}] - {message}");
        }
    }
}
