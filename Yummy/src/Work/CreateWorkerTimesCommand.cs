namespace Yummy.Work;

using System;
using ProtoBuf;
using Types;

/// <summary>
/// Creates one timesheet record per employee for a work session: its activity, location, start,
/// finish and lunch (hours), hourly or piecework. The server gives the new records their ids.
/// </summary>
[ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
public class CreateWorkerTimesCommand : IYummyCommand
{
    public CreateWorkerTimesCommand(Guid commandId, int sessionId, int activityId, int? locationId, DateTime startedAt,
        DateTime finishedAt, double lunchTime, bool isPiecework, int[] employeeIds)
    {
        Id = commandId;
        SessionId = sessionId;
        ActivityId = activityId;
        LocationId = locationId;
        StartedAt = startedAt;
        FinishedAt = finishedAt;
        LunchTime = lunchTime;
        IsPiecework = isPiecework;
        EmployeeIds = employeeIds;
    }

    public Guid Id { get; private set; }
    public int SessionId { get; private set; }
    public int ActivityId { get; private set; }
    public int? LocationId { get; private set; }
    public DateTime StartedAt { get; private set; }
    public DateTime FinishedAt { get; private set; }
    public double LunchTime { get; private set; }
    public bool IsPiecework { get; private set; }
    public int[] EmployeeIds { get; private set; }

    public IEnvelope Envelop(string orgCode, string username, string stationName) =>
        Envelope<CreateWorkerTimesCommand>.Create(this, orgCode, username, stationName);
}
