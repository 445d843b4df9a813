/*
 * Command to move listed pick records from one location and block to another for a work date and
 * division; Accept copies its fields into a PickBlockFixedEvent.
 */
using Yummy.Types;

namespace Yummy.Picking
{
    public record FixPickBlockCommand(Guid Id, DateTime WorkDate, string DivisionCode, int OldLocationId, int NewLocationId, int OldBlockId, string OldBlockName, int NewBlockId, string NewBlockName, int[] PickRecordIds) : IYummyCommand
    {
        /// <summary>
        /// Passes 40 explicitly, the same value as the event's default stream.
        /// </summary>
        public PickBlockFixedEvent Accept() => new(Guid.NewGuid(), WorkDate, DivisionCode, OldLocationId, NewLocationId, OldBlockId, OldBlockName, NewBlockId, NewBlockName, PickRecordIds, 40);

        public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<FixPickBlockCommand>.Create(this, orgCode, username, stationName, null);
    }
}
