/*
 * Command to delete chosen payslips for a pay period, optionally for one contractor, which Accept
 * turns into the matching deleted event.
 */
using Yummy.Types;
namespace Yummy.Payroll
{
    public record DeleteSomePayslipsCommand(Guid Id, DateTime PayPeriodStart, int? ContractorId, int[] PayslipIds) : IYummyCommand
    {
        public SomePayslipsDeletedEvent Accept() => new(Id, PayPeriodStart, ContractorId, PayslipIds);

        public IEnvelope Envelop(string orgCode, string username, string stationName)
            => Envelope<DeleteSomePayslipsCommand>.Create(this, orgCode, username, stationName);
    }
}
