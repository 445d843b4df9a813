/*
 * Records creation of a final-update Stp with the same fields as StpCreatedEvent; Envelop also
 * hands StpGuid to Envelope.Create alongside organisation, user and station.
 */
using Yummy.Types;

namespace Yummy.Payroll;

public class StpFinalUpdateCreatedEvent(Guid id, Guid stpGuid, string tradingName, string bmsId) : IYummyEvent
{
	public Guid Id { get; private set; } = id;

	public Guid StpGuid { get; private set; } = stpGuid;

	public string TradingName { get; private set; } = tradingName;

	public string BmsId { get; private set; } = bmsId;

	public IEnvelope Envelop(string orgCode, string username, string stationName)
	{
		return Envelope<StpFinalUpdateCreatedEvent>.Create(this, orgCode, username, stationName, StpGuid);
	}

	public int EventStream => 90;
}
