/*
 * Requests a change to a session's start, finish or lunch time, leaving any omitted value null.
 */
namespace Yummy.Work;

using System;
using Types;

public record SetSessionTimeCommand(
    Guid Id,
    int SessionId,
    DateTime? StartTime = null,
    DateTime? FinishTime = null,
    float? LunchTime = null
): IYummyCommand
{
    public IEnvelope Envelop(string orgCode, string username, string stationName) =>
        Envelope<SetSessionTimeCommand>.Create(this, orgCode, username, stationName);

    /// <summary>
    /// Copies the fields as given, nulls included, into the event.
    /// </summary>
    public SessionTimeSetEvent Accept() => new(Id, SessionId, StartTime, FinishTime, LunchTime);
}
