/*
 * Records that payslips for one contractor and pay period were emailed, with the process id and
 * the start and end times of that run; Envelop wraps it for stream 90.
 */
using Yummy.Types;

namespace Yummy.Payroll;

public class ContractorPayslipsEmailedEvent(
	Guid id,
	DateTime payPeriodStart,
	int contractorId,
	Guid processId,
	DateTimeOffset processStart,
	DateTimeOffset processEnd
)
	: IYummyEvent
{
	public Guid Id { get; private set; } = id;

	public Guid ProcessId { get; private set; } = processId;

	public int ContractorId { get; private set; } = contractorId;

	/// <summary>
	/// PayPeriodStart is a plain DateTime, while the two process times keep their offset.
	/// </summary>
	public DateTime PayPeriodStart { get; private set; } = payPeriodStart;

	public DateTimeOffset ProcessStart { get; private set; } = processStart;

	public DateTimeOffset ProcessEnd { get; private set; } = processEnd;

	public IEnvelope Envelop(string orgCode, string username, string stationName)
	{
		return Envelope<ContractorPayslipsEmailedEvent>.Create(this, orgCode, username, stationName);
	}

	public int EventStream => 90;
}
