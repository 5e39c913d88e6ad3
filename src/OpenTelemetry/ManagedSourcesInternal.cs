/*
 * Caches one ActivitySource per source name for the whole process, so repeated lookups return the
 * same instance.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using UiPath.OpenTelemetry.Contracts;

namespace TelemetryClient.OpenTelemetry
{
    static class ManagedSourcesInternal
    {
        private static readonly object SourcesLock = new ();
        private static readonly ConcurrentDictionary<string, ActivitySource> SourcesByContainer = new ();

        public static ActivitySource GetActivitySource(string sourceName)
        {
            // Maps a null name to the empty-string entry, because ConcurrentDictionary does not
            // accept null keys.
            sourceName = sourceName ?? string.Empty;
            if (SourcesByContainer.TryGetValue(sourceName, out var activitySource))
            {
                return activitySource;
            }

            // The lock-free read above serves the common hit. Re-checking inside the lock means
            // two threads that miss at the same time still create only one source per name.
            lock (SourcesLock)
            {
                if (SourcesByContainer.TryGetValue(sourceName, out activitySource))
                {
                    return activitySource;
                }

                activitySource = new ActivitySource(ManagedSources.GetActivitySourceName(sourceName), string.Empty);
                SourcesByContainer.TryAdd(sourceName, activitySource);
                return activitySource;
            }
        }
    }
}
