/*
 * Records a change to an account's Archive flag under an event id; Envelop wraps the event with
 * organisation code, username and station name on stream 90.
 */
using Yummy.Types;

namespace Yummy.Payroll;

public class AccountArchivedEvent(Guid id, int accountId, bool archive) : IYummyEvent
{
	public Guid Id { get; private set; } = id;

	public int AccountId { get; private set; } = accountId;

	public bool Archive { get; private set; } = archive;

	public IEnvelope Envelop(string orgCode, string username, string stationName)
	{
		return Envelope<AccountArchivedEvent>.Create(this, orgCode, username, stationName);
	}

	public int EventStream => 90;
}
