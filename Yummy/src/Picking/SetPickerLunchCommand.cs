/*
 * Carries one lunch duration for a work date, to be applied to a set of consolidated timesheets,
 * and produces the event or envelope for it.
 */
using System;
using Yummy.Types;

namespace Yummy.Picking
{
    public class SetPickerLunchCommand : IYummyCommand, IMessage
    {
        private readonly Guid id;
        private readonly DateTime workDate;
        private readonly float lunchTime;
        private readonly int[] timesheetConsolidatedIds;

        public SetPickerLunchCommand(Guid id, DateTime workDate, float lunchTime, int[] timesheetConsolidatedIds)
        {
            this.id = id;
            this.workDate = workDate;
            this.lunchTime = lunchTime;
            // The array is stored as given, without a copy, so later changes by the caller show
            // through TimesheetConsolidatedIds and reach Accept.
            this.timesheetConsolidatedIds = timesheetConsolidatedIds;
        }

        public PickerLunchSetEvent Accept()
        {
            // As in SetAverageTrayWeightCommand, the event Id is a new Guid and not the command
            // Id.
            return new PickerLunchSetEvent(Guid.NewGuid(), workDate, lunchTime, timesheetConsolidatedIds);
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<SetPickerLunchCommand>.Create(this, orgCode, username, stationName);
        }

        public Guid Id => id;

        public DateTime WorkDate => workDate;

        public float LunchTime => lunchTime;

        public int[] TimesheetConsolidatedIds => timesheetConsolidatedIds;
    }
}
