/*
 * Command carrying an edited payslip to be saved, serialised with protobuf-net.
 */
using ProtoBuf;
using Yummy.Types;

namespace Yummy.Payroll
{
    /// <summary>
    /// AllFields makes protobuf-net serialise every field, including auto-property backing fields,
    /// and SkipConstructor means deserialised instances never run the constructor.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
    public class SavePayslipChangesCommand : IYummyCommand
    {
        public Guid Id { get; set; }
        public Payslip Payslip { get; set; }

        public SavePayslipChangesCommand(Guid id, Payslip payslip)
        {
            this.Id = id;
            this.Payslip = payslip;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<SavePayslipChangesCommand>.Create(this, orgCode, username, stationName);
        }

        /// <summary>
        /// The event holds the same Payslip reference under a new id.
        /// </summary>
        public PayslipChangesSavedEvent Accept()
        {
            return new PayslipChangesSavedEvent(Guid.NewGuid(), Payslip);
        }
    }
}
