/*
 * Carries a password change request holding the old and new passwords as given; Accept turns it
 * into a PasswordChangedEvent once the caller has worked out the new hash, and Envelop wraps the
 * command through Envelope.Create.
 */
using System;
using Yummy.Types;

namespace Yummy.Central.Messages
{
    public class ChangePasswordCommand : IYummyCommand
    {
        private readonly Guid id;
        private readonly string username;
        private readonly string oldPassword;
        private readonly string newPassword;


        public ChangePasswordCommand(Guid id, string username, string oldPassword, string newPassword)
        {
            this.id = id;
            this.username = username;
            this.oldPassword = oldPassword;
            this.newPassword = newPassword;
        }

        /// <summary>
        /// Builds the event from this command's username and the supplied hash under a fresh Guid,
        /// so the event's Id is not the command's Id and neither password is passed on.
        /// </summary>
        public PasswordChangedEvent Accept(string newHash)
        {
            return new PasswordChangedEvent(Guid.NewGuid(), username, newHash);
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<ChangePasswordCommand>.Create(this, orgCode, username, stationName);
        }

        public Guid Id
        {
            get { return id; }
        }

        public string Username
        {
            get { return username;}
        }
        public string OldPassword
        {
            get { return oldPassword;}
        }
        public string NewPassword
        {
            get { return newPassword;}
        }
    }
}
