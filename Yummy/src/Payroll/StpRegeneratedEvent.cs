/*
 * Records that the Stp identified by StpGuid was regenerated at RegenDate; Envelop forwards
 * StpGuid to Envelope.Create with organisation, user and station.
 */
using Yummy.Types;

namespace Yummy.Payroll;

public class StpRegeneratedEvent(Guid id, Guid stpGuid, DateTimeOffset regenDate) : IYummyEvent
{
	public Guid Id { get; private set; } = id;

	public Guid StpGuid { get; private set; } = stpGuid;

	public DateTimeOffset RegenDate { get; private set; } = regenDate;

	public IEnvelope Envelop(string orgCode, string username, string stationName)
	{
		return Envelope<StpRegeneratedEvent>.Create(this, orgCode, username, stationName, StpGuid);
	}

	public int EventStream => 90;
}
