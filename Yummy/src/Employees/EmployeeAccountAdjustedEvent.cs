/*
 * Records an applied employee account change: the command's fields plus an EventStream defaulting
 * to 10, wrapped by Envelop with org code, user and station.
 */
using System;
using Yummy.Types;

namespace Yummy.Employees;

public record EmployeeAccountAdjustedEvent(Guid Id, int AccountId, DateTime OpeningDate, decimal? StartingBalance, decimal AutoRepayment, string PayslipDescription, DateTime? ClosingDate, int EventStream = 10) : IYummyEvent
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<EmployeeAccountAdjustedEvent>.Create(this, orgCode, username, stationName);
    }
}
