/*
 * Command carrying a payslip, employee and pay period; Accept turns it into the matching generated
 * event, and Envelop wraps it with org, user and station.
 */
using System;
using Yummy.Types;

namespace Yummy.Payroll
{
    public record GeneratePayslipPieceworkRecordCommand(
      Guid Id,
      int PayslipId,
      int EmployeeId,
      DateTime PayPeriodStart,
      DateTime PayPeriodEnd) : IYummyCommand
    {

        public PayslipPieceworkRecordGeneratedEvent Accept()
        {
            // Fields copy across unchanged; 90 matches the event's default stream.
            return new PayslipPieceworkRecordGeneratedEvent(
                Id,
                PayslipId,
                EmployeeId,
                PayPeriodStart,
                PayPeriodEnd,
                90);
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<GeneratePayslipPieceworkRecordCommand>
                .Create(this, orgCode, username, stationName);
        }
    }
}
