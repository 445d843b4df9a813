/*
 * Records payment summaries sent for a chosen set of employees in one YummyYear, holding their ids
 * as an array with the run's start and end times; Envelop wraps it for stream 90.
 */
using Yummy.Types;

namespace Yummy.Payroll;

public class SomePaymentSummariesSentEvent(
	Guid id,
	YummyYear year,
	int[] employeeIds,
	DateTimeOffset processStart,
	DateTimeOffset processEnd
) : IYummyEvent
{
	public Guid Id { get; private set; } = id;

	public YummyYear Year { get; private set; } = year;

	public int[] EmployeeIds { get; private set; } = employeeIds;

	public DateTimeOffset ProcessStart { get; private set; } = processStart;

	public DateTimeOffset ProcessEnd { get; private set; } = processEnd;

	public IEnvelope Envelop(string orgCode, string username, string stationName)
	{
		return Envelope<SomePaymentSummariesSentEvent>.Create(this, orgCode, username, stationName);
	}

	public int EventStream => 90;
}
