/*
 * Records a response received for an Stp, with its pay period start, contractor name, status text,
 * receipt time and response string. Envelop forwards StpGuid to Envelope.Create along with
 * organisation, user and station, on stream 90.
 */
using Yummy.Types;

namespace Yummy.Payroll;

public class StpResponseReceivedEvent(
	Guid id,
	Guid stpGuid,
	DateTime payPeriodStart,
	string contractorName,
	string status,
	DateTimeOffset receivedAt,
	string response
) : IYummyEvent
{
	public Guid Id { get; private set; } = id;

	public Guid StpGuid { get; private set; } = stpGuid;

	public DateTime PayPeriodStart { get; private set; } = payPeriodStart;

	public string ContractorName { get; private set; } = contractorName;

	public string Status { get; private set; } = status;

	public DateTimeOffset ReceivedAt { get; private set; } = receivedAt;

	public string Response { get; private set; } = response;

	public IEnvelope Envelop(string orgCode, string username, string stationName)
	{
		return Envelope<StpResponseReceivedEvent>.Create(this, orgCode, username, stationName, StpGuid);
	}

	public int EventStream => 90;
}
