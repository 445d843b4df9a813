/*
 * Requests a change to an employee account; Accept copies each field unchanged into an
 * EmployeeAccountAdjustedEvent, and Envelop wraps the command with org code, user and station.
 */
using System;
using System.Text.Json.Serialization;
using Yummy.Types;

namespace Yummy.Employees;

public record AdjustEmployeeAccountCommand(Guid Id, int AccountId, DateTime OpeningDate, decimal? StartingBalance, decimal AutoRepayment, string PayslipDescription, DateTime? ClosingDate) : IYummyCommand
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<AdjustEmployeeAccountCommand>.Create(this, orgCode, username, stationName);
    }

    public EmployeeAccountAdjustedEvent Accept()
    {
        // EventStream isn't passed, so it defaults to 10.
        return new EmployeeAccountAdjustedEvent(Id, AccountId, OpeningDate, StartingBalance, AutoRepayment, PayslipDescription, ClosingDate);
    }
}
