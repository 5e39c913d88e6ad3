/*
 * Builds a client from telemetry.xml beside the executable, sends a sign-in event, then tracks a
 * page event inside an operation that is marked successful and sent when disposed.
 */
using System;
using System.IO;
using TelemetryClient.Contracts;
using TelemetryClient.Contracts.Attributes;

// telemetry.xml sends every event and operation to the console outlet.
var client = new TelemetryClientBuilder()
    .LoadConfig(Path.Combine(AppContext.BaseDirectory, "telemetry.xml"))
    .Build();

client.TrackEvent(new UserSignedIn { UserName = "ada", Email = "ada@example.com", Plan = "free" });

using (var operation = client.StartOperation(new DocumentSaved { Document = "report.txt", Pages = 3 }))
{
    client.TrackEvent(new PageRendered { Page = 1 });
    operation.Success = true;
}

class UserSignedIn : TelemetryEvent
{
    public string UserName { get; set; }
    /// <summary>
    /// Per the attribute's own summary, only the SHA-256 hash of this text is sent.
    /// </summary>
    [TelemetryProperty(Sensitive = true)]
    public string Email { get; set; }
    public string Plan { get; set; }
}

class PageRendered : TelemetryEvent
{
    public int Page { get; set; }
}

class DocumentSaved : TelemetryOperation
{
    public string Document { get; set; }
    public int Pages { get; set; }
}
