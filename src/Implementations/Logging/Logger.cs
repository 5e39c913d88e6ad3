/*
 * A single shared logger that sends each message to every registered provider. These are a queued
 * file writer in a TelemetryClient folder under the system temp path, and the trace output.
 */
using System.Collections.Generic;
using System.IO;

namespace TelemetryClient.Implementations.Logging
{
    internal class Logger : ILogger
    {
        private List<ILoggingProvider> _loggingProviders;

        private Logger()
        {
            _loggingProviders = new List<ILoggingProvider>();
            var defaultFilePath = Path.Combine(Path.GetTempPath(), "TelemetryClient");
            _loggingProviders.Add(new FileLoggingProvider(new SequentialFileLoggingProvider(defaultFilePath)));
            _loggingProviders.Add(new TraceLoggingProvider());
        }
        
        public void Error(string message)
        {
            _loggingProviders.ForEach(provider => provider.Write(LogLevel.Error, message));
        }

        public void Warning(string message)
        {            
            _loggingProviders.ForEach(provider => provider.Write(LogLevel.Warn, message));
        }

        public void Information(string message)
        {         
            _loggingProviders.ForEach(provider => provider.Write(LogLevel.Info, message));
        }

        /// <summary>
        /// Created once, when the class is first used; the private constructor keeps this the only
        /// instance.
        /// </summary>
        internal static ILogger Instance { get; } = new Logger();
    }
}
