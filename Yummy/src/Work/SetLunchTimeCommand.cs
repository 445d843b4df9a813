namespace Yummy.Work;

using System;
using Types;

/// <summary>Sets the lunch (hours) on the given consolidated timesheet records.</summary>
public record SetLunchTimeCommand(Guid Id, float LunchTime, int[] RecordIds) : IYummyCommand
{
    public IEnvelope Envelop(string orgCode, string username, string stationName) =>
        Envelope<SetLunchTimeCommand>.Create(this, orgCode, username, stationName);

    public LunchSetEvent Accept() => new(Id, LunchTime, RecordIds);
}
