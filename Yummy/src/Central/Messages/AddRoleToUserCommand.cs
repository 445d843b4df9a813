/*
 * Carries a request to grant one role to a user with no organisation attached, its fields fixed by
 * the constructor and wrapped by Envelop through Envelope.Create.
 */
using System;
using Yummy.Types;

namespace Yummy.Central.Messages
{
    public class AddRoleToUserCommand : IYummyCommand
    {
        private readonly Guid id;
        private readonly string username;
        private readonly string role;


        public AddRoleToUserCommand(Guid id, string username, string role)
        {
            this.id = id;
            this.username = username;
            this.role = role;
        }

        /// <summary>
        /// Here too the username parameter hides the field, so the envelope's username is the
        /// sender's, not the target's.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<AddRoleToUserCommand>.Create(this, orgCode, username, stationName);
        }

        public Guid Id
        {
            get { return id; }
        }

        public string Username
        {
            get { return username;}
        }
        public string Role
        {
            get { return role;}
        }
    }
}
