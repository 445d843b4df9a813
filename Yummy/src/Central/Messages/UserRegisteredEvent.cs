/*
 * Records a completed user registration, as built by RegisterUserCommand.Accept: the username,
 * profile details, initial roles and the password hash, with Envelop wrapping it through
 * Envelope.Create.
 */
using System;
using Yummy.Types;

namespace Yummy.Central.Messages
{
    public class UserRegisteredEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly UserPrimeInfo info;
        private readonly string username;
        private readonly string[] roles;
        private readonly string newHash;


        public UserRegisteredEvent(Guid id, string username, UserPrimeInfo info, string[] roles, string newHash)
        {
            this.id = id;
            this.username = username;
            this.info = info;
            // Stored without a null check; when built by RegisterUserCommand.Accept the array is
            // never null, since that command swaps null for an empty array.
            this.roles = roles;
            this.newHash = newHash;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<UserRegisteredEvent>.Create(this, orgCode, username, stationName);
        }

        #region IYummyEvent
        /// <summary>
        /// Returns 7, the same value PasswordChangedEvent gives, so both user-account events share
        /// one stream number.
        /// </summary>
        public int EventStream
        {
            get { return 7; }
        }
        #endregion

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
        public string NewHash
        {
            get { return newHash;}
        }
    }
}
