/*
 * Carries a new user's registration data; Accept turns it into a UserRegisteredEvent once the
 * caller supplies the password hash, and Envelop wraps the command through Envelope.Create with
 * the caller's context.
 */
using System;
using Yummy.Types;

namespace Yummy.Central.Messages
{
    public class RegisterUserCommand : IYummyCommand
    {
        private readonly Guid id;
        private readonly string username;
        private readonly UserPrimeInfo info;
        private readonly string[] roles;
        private readonly string newPassword;

        public RegisterUserCommand(
            Guid id,
            string username,
            UserPrimeInfo info,
            string[] roles,
            string newPassword
        )
        {
            this.id = id;
            this.username = username;
            this.info = info;
            // A null roles argument becomes an empty array, so Roles and the event built by Accept
            // never hold null.
            this.roles = roles ?? new string[0];
            this.newPassword = newPassword;
        }

        /// <summary>
        /// Passes the same info and roles references to the event under a fresh Guid; NewPassword
        /// is left behind and only the hash travels on.
        /// </summary>
        public UserRegisteredEvent Accept(string newHash)
        {
            return new UserRegisteredEvent(Guid.NewGuid(), username, info, roles, newHash);
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<RegisterUserCommand>.Create(this, orgCode, username, stationName);
        }

        public Guid Id
        {
            get { return id; }
        }

        public string Username
        {
            get { return username;}
        }

        public UserPrimeInfo Info
        {
            get { return info;}
        }

        public string[] Roles
        {
            get { return roles;}
        }

        public string NewPassword
        {
            get { return newPassword;}
        }
    }
}
