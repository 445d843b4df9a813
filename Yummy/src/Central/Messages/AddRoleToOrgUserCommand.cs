/*
 * Carries a request to grant one role to a user within one organisation, with all fields set once
 * by the constructor; Envelop wraps it with the sender's context through Envelope.Create.
 */
using System;
using Yummy.Types;

namespace Yummy.Central.Messages
{
    public class AddRoleToOrgUserCommand : IYummyCommand
    {
        private readonly Guid id;
        private readonly string username;
        private readonly string orgCode;
        private readonly string role;


        public AddRoleToOrgUserCommand(Guid id, string username, string orgCode, string role)
        {
            this.id = id;
            this.username = username;
            this.orgCode = orgCode;
            this.role = role;
        }

        /// <summary>
        /// The orgCode and username parameters hide the fields of the same name, so the envelope
        /// gets the caller's values, not the target user and organisation carried here.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<AddRoleToOrgUserCommand>.Create(this, orgCode, username, stationName);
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
        public string Role
        {
            get { return role;}
        }
    }
}
