/*
 * Requests that a pick record be reassigned to another employee, and produces the matching event
 * or envelope.
 */
using System;
using Yummy.Types;

namespace Yummy.Picking
{
    public class UpdatePickRecordEmployeeCommand : IYummyCommand, IMessage
    {
        private readonly Guid id;
        private readonly Guid pickRecordGuid;
        private readonly int employeeId;

        public UpdatePickRecordEmployeeCommand(Guid id, Guid pickRecordGuid, int employeeId)
        {
            this.id = id;
            this.pickRecordGuid = pickRecordGuid;
            this.employeeId = employeeId;
        }

        public PickRecordEmployeeUpdatedEvent Accept()
        {
            // The event reuses this command's Id instead of a new Guid, so one command always maps
            // to one event Id.
            return new PickRecordEmployeeUpdatedEvent(id, pickRecordGuid, employeeId);
        }

        public Guid Id => id;

        public Guid PickRecordGuid => pickRecordGuid;

        public int EmployeeId => employeeId;

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // The pick record Guid goes in as the extra argument.
            return Envelope<UpdatePickRecordEmployeeCommand>.Create(this, orgCode, username, stationName, pickRecordGuid);
        }
    }
}
