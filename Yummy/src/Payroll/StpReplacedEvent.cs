/*
 * Records that the Stp named by StpGuid was replaced, keeping the time in a field called
 * RegenDate; Envelop also forwards StpGuid to Envelope.Create.
 */
using Yummy.Types;

namespace Yummy.Payroll;

public class StpReplacedEvent(Guid id, Guid stpGuid, DateTimeOffset regenDate) : IYummyEvent
{
	public Guid Id { get; private set; } = id;

	public Guid StpGuid { get; private set; } = stpGuid;

	public DateTimeOffset RegenDate { get; private set; } = regenDate;

	public IEnvelope Envelop(string orgCode, string username, string stationName)
	{
		return Envelope<StpReplacedEvent>.Create(this, orgCode, username, stationName, StpGuid);
	}

	public int EventStream => 90;
}
