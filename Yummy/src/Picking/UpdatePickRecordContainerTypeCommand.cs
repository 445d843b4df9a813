/*
 * Carries a request to set a pick record's unit as an immutable command; Accept builds a
 * PickRecordContainerTypeUpdatedEvent reusing the command's id, so the command and its event share
 * one Id.
 */
using System;
using Yummy.Types;

namespace Yummy.Picking
{
    public class UpdatePickRecordContainerTypeCommand : IYummyCommand
    {
        private readonly Guid id;
        private readonly Guid pickRecordGuid;
        private readonly int unitId;

        public UpdatePickRecordContainerTypeCommand(Guid id, Guid pickRecordGuid, int unitId)
        {
            this.id = id;
            this.pickRecordGuid = pickRecordGuid;
            this.unitId = unitId;
        }

        public Guid Id => id;
        public Guid PickRecordGuid => pickRecordGuid;
        public int UnitId => unitId;

        public PickRecordContainerTypeUpdatedEvent Accept()
        {
            return new PickRecordContainerTypeUpdatedEvent(id, pickRecordGuid, unitId);
        }

        /// <summary>
        /// Wraps the command itself, not the event Accept produces, keyed by the pick record's
        /// Guid.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<UpdatePickRecordContainerTypeCommand>.Create(
                this, orgCode, username, stationName, pickRecordGuid);
        }
    }
}
