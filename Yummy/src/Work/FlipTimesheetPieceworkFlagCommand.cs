namespace Yummy.Work;

using System;
using Types;

/// <summary>Marks the given consolidated timesheet records as piecework (true) or hourly (false).</summary>
public record FlipTimesheetPieceworkFlagCommand(Guid Id, bool PieceworkFlag, int[] RecordIds) : IYummyCommand
{
    public IEnvelope Envelop(string orgCode, string username, string stationName) =>
        Envelope<FlipTimesheetPieceworkFlagCommand>.Create(this, orgCode, username, stationName);

    public TimesheetPieceworkFlagFlippedEvent Accept() => new(Id, PieceworkFlag, RecordIds);
}
