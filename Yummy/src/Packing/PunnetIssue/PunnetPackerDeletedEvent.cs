/*
 * Records the removal of one employee's punnet entries for the week starting on WeekStart, and
 * lists the ids of the removed entries. Unlike the issue and balance events, it carries no
 * protobuf contract. Envelop wraps it with org, user and station.
 */
using Yummy.Types;

#pragma warning disable CS8618

namespace Yummy.Packing.PunnetIssue;

public class PunnetPackerDeletedEvent : IYummyEvent
{
    public PunnetPackerDeletedEvent(Guid id, DateTime weekStart, int employeeId, Guid[] packingPunnetIds, int eventStream = (int)Yummy.Types.EventStream.Packing)
    {
        Id = id;
        WeekStart = weekStart;
        EmployeeId = employeeId;
        PackingPunnetIds = packingPunnetIds;
        EventStream = (int)Yummy.Types.EventStream.Packing;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<PunnetPackerDeletedEvent>.Create(this, orgCode, username, stationName);

    public int EventStream { get; private set; }
    public Guid Id { get; private set; }
    public DateTime WeekStart { get; private set; }
    public int EmployeeId { get; private set; }
    public Guid[] PackingPunnetIds {get; private set; }
}
