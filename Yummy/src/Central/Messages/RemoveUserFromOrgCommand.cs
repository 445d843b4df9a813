/*
 * Carries a request to take a user out of one organisation, naming only the user and the
 * organisation code; Envelop wraps it through Envelope.Create.
 */
using System;
using Yummy.Types;

namespace Yummy.Central.Messages
{
    public class RemoveUserFromOrgCommand : IYummyCommand
    {
        private readonly Guid id;
        private readonly string username;
        private readonly string orgCode;

        public RemoveUserFromOrgCommand(Guid id, string username, string orgCode)
        {
            this.id = id;
            this.username = username;
            this.orgCode = orgCode;
        }

        /// <summary>
        /// Both hidden parameters mean the envelope's organisation and username come from the
        /// caller, not from this command's fields.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<RemoveUserFromOrgCommand>.Create(this, orgCode, username, stationName);
        }

        public Guid Id
        {
            get { return id; }
        }

        public string Username
        {
            get { return username;}
        }

        public string OrgCode
        {
            get { return orgCode;}
        }
        
    }
}
