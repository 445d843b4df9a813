/*
 * Holds a queued command with destination and source org codes, an employer id and a start and end
 * date, plus two events with the same fields. Accept turns the command into the imported event.
 * Each record wraps itself through Envelope.Create, passing null as the final argument.
 */
using System;
using Yummy.Types;

namespace Yummy.Work;

/// <summary>
/// Shares the field layout and default EventStream with HostWorkImportedEvent.
/// </summary>
public record ImportedWorkDeletedEvent(
    Guid Id,
    string? DestOrgCode,
    string? SourceOrgCode,
    int EmployerId,
    DateTime StartDate,
    DateTime EndDate,
    int EventStream = 30)
          : IYummyEvent
{
    public IEnvelope Envelop(string orgCode, string username, string stationName) =>
        Envelope<ImportedWorkDeletedEvent>.Create(this, orgCode, username, stationName, null);
}

public record ImportWorkFromHostCommand(
        Guid Id,
        string DestOrgCode,
        string SourceOrgCode,
        int EmployerId,
        DateTime StartDate,
        DateTime EndDate) : IYummyQueuedCommand
{
    public IEnvelope Envelop(string orgCode, string username, string stationName) =>
        Envelope<ImportWorkFromHostCommand>.Create(this, orgCode, username, stationName, null);

    /// <summary>
    /// Copies every field across, and the command's non-nullable org codes fill the event's
    /// nullable ones. EventStream is not passed, so it stays at its default of 30.
    /// </summary>
    public HostWorkImportedEvent Accept() => new(Id, DestOrgCode, SourceOrgCode,
        EmployerId, StartDate, EndDate);
}

public record HostWorkImportedEvent(
        Guid Id,
        string? DestOrgCode,
        string? SourceOrgCode,
        int EmployerId,
        DateTime StartDate,
        DateTime EndDate,
        int EventStream = 30)
        : IYummyEvent
{
    public IEnvelope Envelop(string orgCode, string username, string stationName) =>
        Envelope<HostWorkImportedEvent>.Create(this, orgCode, username, stationName, null);
}
