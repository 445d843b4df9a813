/*
 * Protobuf-serialisable command asking for the payslip with PayslipId to be unfinalised. As with
 * SavePayslipChangesCommand, all fields are serialised and the constructor is skipped on
 * deserialisation.
 */
using ProtoBuf;
using System;
using Yummy.Types;

namespace Yummy.Payroll
{
    [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
    public class UnfinalisePayslipCommand : IYummyCommand
    {
        public Guid Id { get; set; }
        public int PayslipId { get; set; }

        public UnfinalisePayslipCommand(Guid id, int payslipId)
        {
            Id = id;
            PayslipId = payslipId;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // A new Guid is made each time it is enveloped.
            return Envelope<UnfinalisePayslipCommand>.Create(this, orgCode, username, stationName, Guid.NewGuid());
        }
    }
}
