/*
 * Immutable event announcing the approved unit pay rates for one session at a specific location.
 */
using Yummy.Types;

namespace Yummy.Payroll.Sessions;

public record BaseRatesSetEvent(
    Guid Id,
    string DivisionCode,
    int LocationId,
    int ActivityId,
    string SessionTitle,
    UnitPayRate[] ApprovedRates,
    string ApprovedBy,
    DateTimeOffset ApprovedAt,
    string? Notes,
    int EventStream = 90
) : IYummyEvent
{
    /// <summary>
    /// Wraps this event with organisation, user and station context through the generic envelope
    /// factory.
    /// </summary>
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<BaseRatesSetEvent>.Create(this, orgCode, username, stationName);
    }
}
