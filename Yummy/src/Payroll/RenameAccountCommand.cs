/*
 * Command recording an account rename from OldName to NewName, which Accept turns into an
 * AccountRenamedEvent.
 */
using Yummy.Types;

namespace Yummy.Payroll
{
    public class RenameAccountCommand : IYummyCommand
    {
        public Guid Id { get; private set; }
        public int AccountId { get; private set; }
        public string OldName { get; private set; }
        public string NewName { get; private set; }

        public RenameAccountCommand(Guid id, int accountId, string oldName, string newName)
        {
            Id = id;
            AccountId = accountId;
            OldName = oldName;
            NewName = newName;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // A new Guid is generated on each call, so enveloping the same command twice gives
            // different values there.
            return Envelope<RenameAccountCommand>.Create(this, orgCode, username, stationName, Guid.NewGuid());
        }

        /// <summary>
        /// The event reuses the command's Id rather than a new one, so every call for one command
        /// yields the same event id.
        /// </summary>
        public AccountRenamedEvent Accept()
        {
            return new AccountRenamedEvent(Id, AccountId, OldName, NewName);
        }
    }
}
