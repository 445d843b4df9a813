/*
 * Records a saved payslip change by carrying the whole Payslip object with the event id, and wraps
 * it through Envelope.Create on stream 90.
 */
using Yummy.Types;

namespace Yummy.Payroll;

public class PayslipChangesSavedEvent(Guid id, Payslip payslip) : IYummyEvent
{
	public Guid Id { get; private set; } = id;

	public Payslip Payslip { get; private set; } = payslip;

	public IEnvelope Envelop(
		string orgCode,
		string username,
		string stationName
	)
	{
		return Envelope<PayslipChangesSavedEvent>.Create(this, orgCode, username, stationName);
	}

	public int EventStream => 90;
}
