/*
 * Command to update the STP record identified by StpGuid with a payload and regeneration date.
 * Like RegenerateStpCommand, it passes StpGuid to the envelope.
 */
using Yummy.Types;

namespace Yummy.Payroll
{
    public class UpdateStpEventCommand : IYummyCommand
    {
        public Guid Id { get; private set; }
        public Guid StpGuid { get; private set; }
        public string Payload { get; private set; }
        public DateTimeOffset RegenDate { get; private set; }

        public UpdateStpEventCommand(Guid id, Guid stpGuid, string payload, DateTimeOffset regenDate)
        {
            Id = id;
            StpGuid = stpGuid;
            Payload = payload;
            RegenDate = regenDate;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<UpdateStpEventCommand>.Create(this, orgCode, username, stationName, StpGuid);
        }

        /// <summary>
        /// The event gets a new id and StpGuid, and it is stamped with the regenTime passed to this
        /// call.
        /// </summary>
        public StpUpdatedEvent Accept(DateTimeOffset regenTime)
        {
            return new StpUpdatedEvent(Guid.NewGuid(), StpGuid, regenTime);
        }
    }
}
