/*
 * Represents a request to set the archived state of one account. Envelop wraps it under a fresh
 * Guid, and Accept turns it into the matching event.
 */
using System;
using Yummy.Types;

namespace Yummy.Payroll
{
  public class ArchiveAccountCommand : IYummyCommand
  {
    public Guid Id { get; private set; }

    public int AccountId { get; private set; }

    /// <summary>
    /// One flag carries the requested state, and Accept copies it into the event unchanged.
    /// </summary>
    public bool Archive { get; private set; }

    public ArchiveAccountCommand(Guid id, int accountId, bool archive)
    {
      Id = id;
      AccountId = accountId;
      Archive = archive;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
      return Envelope<ArchiveAccountCommand>.Create(this, orgCode, username, stationName, Guid.NewGuid());
    }

    public AccountArchivedEvent Accept()
    {
      return new AccountArchivedEvent(Id, AccountId, Archive);
    }
  }
}
