/*
 * Records a completed payroll run as an event whose constructor arguments are captured once into
 * readonly fields, exposed through get-only properties, and wrapped with caller context by
 * Envelop.
 */
using Yummy.Types;

namespace Yummy.Payroll;

/// <summary>
/// Unlike the other events, this one keeps its values in readonly fields.
/// </summary>
public class PayrollProcessedEvent(Guid id, Guid processId, DateTime payPeriodStart, DateTimeOffset processStart, DateTimeOffset processEnd) : IYummyEvent
{
	private readonly Guid id = id;
	private readonly Guid processId = processId;
	/// <summary>
	/// Unlike the process times, the pay period start is a plain DateTime with no offset.
	/// </summary>
	private readonly DateTime payPeriodStart = payPeriodStart;
	private readonly DateTimeOffset processStart = processStart;
	private readonly DateTimeOffset processEnd = processEnd;

	/// <summary>
	/// Passes this event and the three context strings unchanged to the generic Envelope factory
	/// typed on this class.
	/// </summary>
	public IEnvelope Envelop(string orgCode, string username, string stationName)
	{
		return Envelope<PayrollProcessedEvent>.Create(this, orgCode, username, stationName);
	}

	/// <summary>
	/// Constant for every instance, independent of the constructor arguments.
	/// </summary>
	public int EventStream => 90;

	public Guid Id => id;

	public Guid ProcessId => processId;

	public DateTime PayPeriodStart => payPeriodStart;

	public DateTimeOffset ProcessStart => processStart;

	public DateTimeOffset ProcessEnd => processEnd;
}
