/*
 * Records creation of an Stp identified by StpGuid, with its trading name and BmsId; unlike the
 * account events, Envelop passes StpGuid to Envelope.Create as an extra argument.
 */
using Yummy.Types;

namespace Yummy.Payroll;

public class StpCreatedEvent(Guid id, Guid stpGuid, string tradingName, string bmsId) : IYummyEvent
{
	public Guid Id { get; private set; } = id;

	public Guid StpGuid { get; private set; } = stpGuid;

	public string TradingName { get; private set; } = tradingName;

	public string BmsId { get; private set; } = bmsId;

	public IEnvelope Envelop(string orgCode, string username, string stationName)
	{
		return Envelope<StpCreatedEvent>.Create(this, orgCode, username, stationName, StpGuid);
	}

	public int EventStream => 90;
}
