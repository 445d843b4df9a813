/*
 * Announces a lunch duration set for one work date and the consolidated timesheet ids it applies
 * to. It is published on the timesheet event stream rather than the pick-record stream, with its
 * state held in readonly fields behind read-only properties.
 */
using Yummy.Types;
using Yummy.Work;

namespace Yummy.Picking;

[Message("picker_lunch_set", 1)]
public class PickerLunchSetEvent : IYummyEvent
{
    private readonly Guid id;
    private readonly DateTime workDate;
    private readonly float lunchTime;
    private readonly int[] timesheetConsolidatedIds;

    public PickerLunchSetEvent(Guid id, DateTime workDate, float lunchTime, int[] timesheetConsolidatedIds)
    {
        this.id = id;
        this.workDate = workDate;
        this.lunchTime = lunchTime;
        this.timesheetConsolidatedIds = timesheetConsolidatedIds;
    }

    /// <summary>
    /// No Id is passed to Envelope.Create here, unlike PickRecordAddedEvent and PickerWeighInEvent.
    /// </summary>
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<PickerLunchSetEvent>.Create(this, orgCode, username, stationName);
    }

    public int EventStream => (int)EventStreamId.TimesheetEvents;
    public Guid Id => id;
    public DateTime WorkDate => workDate;
    public float LunchTime => lunchTime;
    public int[] TimesheetConsolidatedIds => timesheetConsolidatedIds;
}
