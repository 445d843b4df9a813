/*
 * Turns an approval of rates for one session into a SessionRatesSetEvent carrying the command's
 * fields unchanged. It also wraps the command in an envelope naming the organisation, user and
 * station.
 */
using System;
using Yummy.Types;

namespace Yummy.Payroll.Sessions;

/// <summary>
/// Command to set approved rates for a specific session
/// </summary>
public record SetSessionRatesCommand(
    Guid Id,
    int SessionId,
    UnitPayRate[] ApprovedRates,
    string ApprovedBy,
    DateTimeOffset ApprovedAt,
    string? Notes
) : IYummyCommand
{
    public SessionRatesSetEvent Accept()
    {
        // The event also receives a fixed 90, the same value the base-rates command passes.
        return new SessionRatesSetEvent(
            Id,
            SessionId,
            ApprovedRates,
            ApprovedBy,
            ApprovedAt,
            Notes,
            90);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<SetSessionRatesCommand>.Create(this, orgCode, username, stationName, null);
    }
}
