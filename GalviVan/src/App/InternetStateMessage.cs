/*
 * Notification carrying whether the internet is reachable plus a text note, each set only in the
 * constructor, with a new Guid Id per instance; Envelop wraps it with org, user and station for
 * sending.
 */
using System;
using Yummy.Types;

namespace GalviVan.App
{
    public class InternetStateMessage : IMessage
    {
        private readonly bool connected;
        private readonly string message;

        public InternetStateMessage(bool connected, string message)
        {
            Id = Guid.NewGuid();
            this.connected = connected;
            this.message = message;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
            => Envelope<InternetStateMessage>.Create(this, orgCode, username, stationName);

        public Guid Id { get; private set; }
        public bool Connected => connected;
        public string Message => message;
    }
}
