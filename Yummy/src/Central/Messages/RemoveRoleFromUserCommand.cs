/*
 * Carries a request to withdraw one role from a user with no organisation attached, mirroring
 * AddRoleToUserCommand; its fields are fixed by the constructor.
 */
using System;
using Yummy.Types;

namespace Yummy.Central.Messages
{
    public class RemoveRoleFromUserCommand : IYummyCommand
    {
        private readonly Guid id;
        private readonly string username;
        private readonly string role;


        public RemoveRoleFromUserCommand(Guid id, string username, string role)
        {
            this.id = id;
            this.username = username;
            this.role = role;
        }

        /// <summary>
        /// The username parameter hides the field, so the envelope records who sent the command,
        /// not whose role is removed.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<RemoveRoleFromUserCommand>.Create(this, orgCode, username, stationName);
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
