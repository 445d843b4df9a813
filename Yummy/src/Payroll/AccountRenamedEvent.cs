/*
 * Records an account rename, keeping both the old and new names beside the account id; it also
 * carries the IStayLocal marker, and Envelop wraps it with organisation, user and station.
 */
using Yummy.Types;

namespace Yummy.Payroll;

public class AccountRenamedEvent(Guid id, int accountId, string oldName, string newName) : IYummyEvent, IStayLocal
{
	public Guid Id { get; private set; } = id;

	public int AccountId { get; private set; } = accountId;

	public string OldName { get; private set; } = oldName;

	public string NewName { get; private set; } = newName;

	public IEnvelope Envelop(string orgCode, string username, string stationName)
	{
		return Envelope<AccountRenamedEvent>.Create(this, orgCode, username, stationName);
	}

	public int EventStream => 90;
}
