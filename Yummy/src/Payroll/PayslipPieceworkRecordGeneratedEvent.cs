/*
 * Event produced when a payslip's piecework record is generated; Envelop wraps it with org, user
 * and station details.
 */
using System;
using Yummy.Types;

namespace Yummy.Payroll;

/// <summary>
/// EventStream is 90 unless given.
/// </summary>
public record PayslipPieceworkRecordGeneratedEvent(
    Guid Id,
    int PayslipId,
    int EmployeeId,
    DateTime PayPeriodStart,
    DateTime PayPeriodEnd,
    int EventStream = 90) : IYummyEvent
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<PayslipPieceworkRecordGeneratedEvent>
            .Create(this, orgCode, username, stationName);
    }
}
