/*
 * Records that the Stp named by StpGuid was updated at RegenDate; Envelop passes StpGuid to
 * Envelope.Create beside organisation, user and station.
 */
using Yummy.Types;

namespace Yummy.Payroll;

public class StpUpdatedEvent(Guid id, Guid stpGuid, DateTimeOffset regenDate) : IYummyEvent
{
	public Guid Id { get; private set; } = id;

	public Guid StpGuid { get; private set; } = stpGuid;

	public DateTimeOffset RegenDate { get; private set; } = regenDate;

	public IEnvelope Envelop(string orgCode, string username, string stationName)
	{
		return Envelope<StpUpdatedEvent>.Create(this, orgCode, username, stationName, StpGuid);
	}

	public int EventStream => 90;
}
