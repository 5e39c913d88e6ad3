/*
 * Maps telemetry client events and operations onto System.Diagnostics activities taken from a
 * per-container ActivitySource. An operation's activity starts at StartTimestamp.
 * SyncActivityFromOperationBeforeCollect later copies properties into tags, sets the status, the
 * recorded flag and the end time, and then disposes the activity. An event becomes a short-lived
 * custom-event activity. When the activity reports that OpenTelemetry processed it, the source
 * telemetry is flagged through OtelMarker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Properties;
using UiPath.OpenTelemetry;

namespace TelemetryClient.OpenTelemetry;

internal static class TelemetryClientToOtelHelper
{
    public static DateTime ToDateTimeUtc(this DateTimeOffset dateTimeOffset)
    {
        // Rebuilds the value with UTC kind from UTC ticks. For example, 10:00 +02:00 becomes 08:00
        // UTC.
        return new DateTime(dateTimeOffset.ToUniversalTime().DateTime.Ticks, DateTimeKind.Utc);
    }

    /// <summary>
    /// Called on disposing of TelemetryClient.Implementations.Operations.Operation.
    /// </summary>
    public static void SyncActivityFromOperationBeforeCollect(IOperation operation, Activity? activity)
    {
        if (activity is null)
        {
            return;
        }

        foreach (var propertyKey in operation.Properties.PropertyKeys)
        {
            activity.AddTag(propertyKey, ConvertPropertyToTagValue(operation.Properties[propertyKey]));
        }

        var operationStatus = operation.Success switch
        {
            null => ActivityStatusCode.Unset,
            true => ActivityStatusCode.Ok,
            false => ActivityStatusCode.Error,
        };
        // A dropped operation clears the Recorded flag, so processors that check that flag skip
        // the activity.
        if (operation.IsDropped)
        {
            activity.UnsetRecordedFlag();
        }
        else
        {
            activity.SetRecordedFlag();
        }

        activity.SetStatus(operationStatus);
        activity.SetEndTime(operation.EndTimestamp.ToDateTimeUtc());
        // Dispose stops the activity. It has to come after SetEndTime, or the end time would
        // become the current time instead of the operation's.
        activity.Dispose();
    }

    private static string ConvertPropertyToTagValue(IPropertyValue? propertyValue)
    {
        var propertyValueStr = propertyValue?.ToString();
        // For example, a null value or "" becomes the tag value "empty".
        return string.IsNullOrEmpty(propertyValueStr) ? "empty" : propertyValueStr;
    }

    public static void TrackEvent(IEvent @event)
    {
        var src = ManagedSourcesInternal.GetActivitySource(@event.Container);
        var extraInfo = @event.Properties
            .PropertyKeys.ToDictionary<string, string, object?>(pk => pk, pk => ConvertPropertyToTagValue(@event.Properties[pk]).ToString()) as
            IEnumerable<KeyValuePair<string, object?>>;

        var eventName = @event.Name;

        // The using disposes the activity at the end of the method, after the processed check has
        // run.
        using var dedicatedActivity = src.TrackCustomEventInternal(
            eventName,
            extraInfo,
            timestamp: @event.Timestamp);

        if (dedicatedActivity.WasProccessedByOpenTelemetry())
        {
            @event.MarkAsProcessedByOpenTelemetry();
        }
    }

    public static void SetupActivitySyncOnOperationStart(this IOperation iOperation)
    {
        // The cast requires the concrete Operation type, because SetActivity is only defined
        // there.
        var operation = (Implementations.Operations.Operation)iOperation;
        Activity? activity = StartActivity(operation);
        if (activity is null)
        {
            return;
        }
        else
        {
            operation.SetActivity(activity);
        }
    }

    public static Activity? StartActivity(IOperation operation)
    {
        var src = ManagedSourcesInternal.GetActivitySource(operation.Container);
        // StartActivity returns null when no listener samples this source. In that case nothing is
        // attached or marked.
        var activity = src.StartActivity(
            ActivityKind.Consumer,
            startTime: operation.StartTimestamp,
            name: operation.Name);
        if (activity is null)
        {
            return null;
        }

        if (activity.WasProccessedByOpenTelemetry())
        {
            operation.MarkAsProcessedByOpenTelemetry();
        }

        return activity;
    }
}
