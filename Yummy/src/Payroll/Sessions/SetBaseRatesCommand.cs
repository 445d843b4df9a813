/*
 * Turns an approval of base rates for one activity at a division and location into a
 * BaseRatesSetEvent, passing every command field across unchanged. It also wraps the command in an
 * envelope that records the organisation, user and station.
 */
using System;
using Yummy.Types;

namespace Yummy.Payroll.Sessions;

/// <summary>
/// Command to set approved base rates for a specific activity
/// </summary>
public record SetBaseRatesCommand(
    Guid Id,
    string DivisionCode,
    int LocationId,
    int ActivityId,
    string SessionTitle,
    UnitPayRate[] ApprovedRates,
    string ApprovedBy,
    DateTimeOffset ApprovedAt,
    string? Notes
) : IYummyCommand
{
    public BaseRatesSetEvent Accept()
    {
        // The trailing 90 is a fixed value that is not taken from the command, so every event
        // built here gets the same number.
        return new BaseRatesSetEvent(
            Id,
            DivisionCode,
            LocationId,
            ActivityId,
            SessionTitle,
            ApprovedRates,
            ApprovedBy,
            ApprovedAt,
            Notes,
            90);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<SetBaseRatesCommand>.Create(this, orgCode, username, stationName, null);
    }
}
