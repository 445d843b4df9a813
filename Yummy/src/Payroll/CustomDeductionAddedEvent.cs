/*
 * Records a new custom deduction by its id and title; it carries the IStayLocal marker and, like
 * the other payroll events, reports stream 90 and wraps itself with Envelope.Create.
 */
using Yummy.Types;

namespace Yummy.Payroll;

public class CustomDeductionAddedEvent(Guid id, int deductionId, string deductionTitle) : IYummyEvent, IStayLocal
{
	public Guid Id { get; private set; } = id;
	public int DeductionId { get; private set; } = deductionId;
	public string DeductionTitle { get; private set; } = deductionTitle;

	public IEnvelope Envelop(string orgCode, string username, string stationName)
	{
		return Envelope<CustomDeductionAddedEvent>.Create(this, orgCode, username, stationName);
	}

	public int EventStream => 90;
}
