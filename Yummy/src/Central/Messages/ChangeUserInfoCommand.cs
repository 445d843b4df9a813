/*
 * Carries replacement profile details for a user; Envelop wraps it through Envelope.Create with
 * the caller's context rather than these fields.
 */
using System;
using Yummy.Types;

namespace Yummy.Central.Messages
{
    public class ChangeUserInfoCommand : IYummyCommand
    {
        private readonly Guid id;
        private readonly string username;
        private readonly UserPrimeInfo info;

        public ChangeUserInfoCommand(Guid id, string username, UserPrimeInfo info)
        {
            this.id = id;
            this.username = username;
            // Stores the UserPrimeInfo reference as given; its properties stay settable, and its
            // Username is not checked against the username passed alongside it.
            this.info = info;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<ChangeUserInfoCommand>.Create(this, orgCode, username, stationName);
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
        
        
    }
}
