/*
 * Defines a command for creating a work session and the event it yields. Accept copies each
 * command field unchanged into the event. Both records can wrap themselves in an envelope tagged
 * with organisation, user and station.
 */
namespace Yummy.Work;

using System;
using Types;

public record CreateSessionCommand(
    Guid Id,
    Guid SessionGuid,
    DateTime WorkDate,
    string SessionTitle,
    string DivisionCode,
    int LocationId,
    int ActivityId,
    string StationName,
    DateTime StartTime,
    DateTime? FinishTime,
    DateTimeOffset CreatedAt,
    string OrgCode,
    int? HostSessionId
) : IYummyCommand
{
    public IEnvelope Envelop(string orgCode, string username, string stationName) =>
        Envelope<CreateSessionCommand>.Create(this, orgCode, username, stationName);

    /// <summary>
    /// Passes every field positionally in declaration order, so both records must keep parameter
    /// lists that match in order and type; EventStream keeps its default.
    /// </summary>
    public SessionCreatedEvent Accept() => new(
        Id, SessionGuid, WorkDate, SessionTitle, DivisionCode,
        LocationId, ActivityId, StationName, StartTime, FinishTime, CreatedAt, OrgCode, HostSessionId
    );
}

public record SessionCreatedEvent(
    Guid Id,
    Guid SessionGuid,
    DateTime WorkDate,
    string SessionTitle,
    string DivisionCode,
    int LocationId,
    int ActivityId,
    string StationName,
    DateTime StartTime,
    DateTime? FinishTime,
    DateTimeOffset CreatedAt,
    string OrgCode,
    int? HostSessionId,
    int EventStream = 30
) : IYummyEvent
{
    public IEnvelope Envelop(string orgCode, string username, string stationName) =>
        Envelope<SessionCreatedEvent>.Create(this, orgCode, username, stationName);
}
