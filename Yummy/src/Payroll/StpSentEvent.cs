/*
 * Records that an Stp was sent, with its pay period start, contractor name, send time, who
 * accepted it and the response string. Like the other Stp events, Envelop forwards StpGuid to
 * Envelope.Create on stream 90.
 */
using Yummy.Types;

namespace Yummy.Payroll;

public class StpSentEvent(
	Guid id,
	Guid stpGuid,
	DateTime payPeriodStart,
	string contractorName,
	DateTimeOffset sentAt,
	string acceptedBy,
	string response
) : IYummyEvent
{
	public Guid Id { get; private set; } = id;

	public Guid StpGuid { get; private set; } = stpGuid;

	public DateTime PayPeriodStart { get; private set; } = payPeriodStart;

	public string ContractorName { get; private set; } = contractorName;

	public DateTimeOffset SentAt { get; private set; } = sentAt;

	public string AcceptedBy { get; private set; } = acceptedBy;

	public string Response { get; private set; } = response;

	public IEnvelope Envelop(string orgCode, string username, string stationName)
	{
		return Envelope<StpSentEvent>.Create(this, orgCode, username, stationName, StpGuid);
	}

	public int EventStream => 90;
}
