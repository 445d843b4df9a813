/*
 * Progress report holding a job name, an integer percentage and a text note, each set only in the
 * constructor, with a new Guid Id per instance; Envelop wraps it with org, user and station for
 * sending.
 */
using System;
using Yummy.Types;

namespace GalviVan.App
{
    public class ProgressMessage : IMessage
    {
        private readonly string job;
        private readonly int progressPercent;
        private readonly string message;

        public ProgressMessage(string job, int progressPercent, string message)
        {
            Id = Guid.NewGuid();
            this.job = job;
            this.progressPercent = progressPercent;
            this.message = message;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
            => Envelope<ProgressMessage>.Create(this, orgCode, username, stationName);

        public Guid Id { get; private set; }
        public string Job => job;
        public int ProgressPercent => progressPercent;
        public string Message => message;
    }
}
