/*
 * Records the pay rates approved for one session, with approver, time and notes, as an event that
 * can be put in an envelope.
 */
using Yummy.Types;

namespace Yummy.Payroll.Sessions;

public record SessionRatesSetEvent(
        Guid Id,
        int SessionId,
        UnitPayRate[] ApprovedRates,
        string ApprovedBy,
        DateTimeOffset ApprovedAt,
        string Notes,
        int EventStream = 90)
    : IYummyEvent
{
    /// <summary>
    /// Passes this event, the organisation code, user name and station name to
    /// Envelope&lt;SessionRatesSetEvent&gt;.Create to build the envelope.
    /// </summary>
    public IEnvelope Envelop(
          string orgCode,
          string username,
          string stationName)
        => Envelope<SessionRatesSetEvent>
            .Create(this, orgCode, username, stationName);
}
