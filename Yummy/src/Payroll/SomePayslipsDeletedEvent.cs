/*
 * Event recording that chosen payslips were deleted; EventStream defaults to 90 when omitted, as
 * the delete command's Accept does.
 */
using Yummy.Types;
namespace Yummy.Payroll
{
    public record SomePayslipsDeletedEvent(Guid Id, DateTime PayPeriodStart, int? ContractorId, int[] PayslipIds, int EventStream = 90) : IYummyEvent
    {
        public IEnvelope Envelop(string orgCode, string username, string stationName)
            => Envelope<SomePayslipsDeletedEvent>.Create(this, orgCode, username, stationName);
    }
}
