/*
 * Event recording a pick block move for listed pick records, stamped with stream 40 unless another
 * is given.
 */
using Yummy.Types;

namespace Yummy.Picking
{
    /// <summary>
    /// Record equality compares PickRecordIds by array reference, not by contents.
    /// </summary>
    public record PickBlockFixedEvent(Guid Id, DateTime WorkDate, string DivisionCode, int OldLocationId, int NewLocationId, int OldBlockId, string OldBlockName, int NewBlockId, string NewBlockName, int[] PickRecordIds, int EventStream = 40) : IYummyEvent, IStayLocal
    {
        public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<PickBlockFixedEvent>.Create(this, orgCode, username, stationName, null);
    }
}
