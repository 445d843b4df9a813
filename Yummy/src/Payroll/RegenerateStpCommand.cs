/*
 * Command to regenerate the STP record identified by StpGuid from a payload. Envelop passes
 * StpGuid to the envelope alongside the organisation, user and station.
 */
using Yummy.Types;

namespace Yummy.Payroll
{
    public class RegenerateStpCommand : IYummyCommand
    {
        public Guid Id { get; private set; }
        public Guid StpGuid { get; private set; }
        public string Payload { get; private set; }

        public RegenerateStpCommand(Guid id, Guid stpGuid, string payload)
        {
            Id = id;
            StpGuid = stpGuid;
            Payload = payload;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<RegenerateStpCommand>.Create(this, orgCode, username, stationName, StpGuid);
        }

        /// <summary>
        /// The event gets a fresh id and the given time; Payload is not carried into it.
        /// </summary>
        public StpRegeneratedEvent Accept(DateTimeOffset regenTime)
        {
            return new StpRegeneratedEvent(Guid.NewGuid(), StpGuid, regenTime);
        }
    }
}
