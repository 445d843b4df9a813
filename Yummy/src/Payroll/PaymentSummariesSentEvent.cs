/*
 * Records that payment summaries for one contractor and one YummyYear were sent, with the start
 * and end times of the sending run; Envelop wraps it with organisation, user and station for
 * stream 90.
 */
using Yummy.Types;

namespace Yummy.Payroll;

public class PaymentSummariesSentEvent(
	Guid id,
	YummyYear year,
	int contractorId,
	DateTimeOffset processStart,
	DateTimeOffset processEnd
)
	: IYummyEvent
{
	public Guid Id { get; private set; } = id;

	public YummyYear Year { get; private set; } = year;

	public int ContractorId { get; private set; } = contractorId;

	public DateTimeOffset ProcessStart { get; private set; } = processStart;

	public DateTimeOffset ProcessEnd { get; private set; } = processEnd;

	public IEnvelope Envelop(string orgCode, string username, string stationName)
	{
		return Envelope<PaymentSummariesSentEvent>.Create(this, orgCode, username, stationName);
	}

	public int EventStream => 90;
}
