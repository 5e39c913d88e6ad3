/*
 * Hands log messages to an inner provider through a dataflow queue. Callers of Write return at
 * once, while a single worker writes the messages one at a time in posting order.
 */
using System;
using System.Threading;
using System.Threading.Tasks.Dataflow;

namespace TelemetryClient.Implementations.Logging
{
    internal class FileLoggingProvider : ILoggingProvider, IDisposable
    {
        private readonly ActionBlock<LogParameters> _queue;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly IInnerLoggingProvider _innerFileLoggingProvider; 

        public FileLoggingProvider(IInnerLoggingProvider innerFileLoggingProvider)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _innerFileLoggingProvider = innerFileLoggingProvider;
            // MaxDegreeOfParallelism 1 keeps the inner Write, and its file rolling, from running
            // on two messages at once.
            _queue = new ActionBlock<LogParameters>(_innerFileLoggingProvider.Write, 
                new ExecutionDataflowBlockOptions {CancellationToken = _cancellationTokenSource.Token, MaxDegreeOfParallelism = 1});
        }

        public void Write(LogLevel logLevel, string message)
        {
            // The timestamp is taken here, when the message is queued, not when it is written.
            _queue.Post(new LogParameters(logLevel, message, System.DateTime.UtcNow));
        }

        public void Dispose()
        {
            if (_cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }
            
            // Cancelling stops the queue: messages still waiting are not written, and later posts
            // are declined.
            _cancellationTokenSource.Cancel();
        }
    }
}
