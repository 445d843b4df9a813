/*
 * Carries a request to add a user to an organisation with an initial set of roles; Envelop wraps
 * it through Envelope.Create using the caller's context, not these fields.
 */
using System;
using Yummy.Types;

namespace Yummy.Central.Messages
{
    public class AddUserToOrgCommand : IYummyCommand
    {
        private readonly Guid id;
        private readonly string username;
        private readonly string orgCode;
        private readonly string[] roles;


        public AddUserToOrgCommand(Guid id, string username, string orgCode, string[] roles)
        {
            this.id = id;
            this.username = username;
            this.orgCode = orgCode;
            // Keeps the caller's array itself, with no copy and no null check, so later changes to
            // it show through Roles.
            this.roles = roles;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<AddUserToOrgCommand>.Create(this, orgCode, username, stationName);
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
        public string[] Roles
        {
            get { return roles;}
        }
    }
}
