/*
 * Records that a user's password hash was replaced, as produced by ChangePasswordCommand.Accept;
 * it carries only the username and new hash, and Envelop wraps it through Envelope.Create.
 */
using System;
using Yummy.Types;

namespace Yummy.Central.Messages
{
    public class PasswordChangedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly string username;
        private readonly string newHash;


        public PasswordChangedEvent(Guid id, string username, string newHash)
        {
            this.id = id;
            this.username = username;
            this.newHash = newHash;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<PasswordChangedEvent>.Create(this, orgCode, username, stationName);
        }

        #region IYummyEvent
        /// <summary>
        /// Returns the fixed value 7, the same number UserRegisteredEvent reports, so both
        /// user-account events give one stream number.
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
        public string NewHash
        {
            get { return newHash;}
        }
    }
}
