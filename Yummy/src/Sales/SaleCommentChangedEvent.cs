/*
 * Immutable event recording that a sale's comment was replaced. It carries only the new text, not
 * the old, and Envelop passes the sale guid with the organisation code, user and station.
 */
using System;
using Yummy.Types;

namespace Yummy.Sales
{
    public class SaleCommentChangedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly Guid saleGuid;
        private readonly string newComment;

        public SaleCommentChangedEvent(Guid id, Guid saleGuid, string newComment)
        {
            this.id = id;
            this.saleGuid = saleGuid;
            this.newComment = newComment;
        }

        public IEnvelope Envelop(String orgCode, String username, String stationName)
        {
            return Envelope<SaleCommentChangedEvent>.Create(this, orgCode, username, stationName, saleGuid);
        }

        public int EventStream { get { return 60; } }

        public Guid Id { get { return id; } }
        public Guid SaleGuid { get { return saleGuid; } }
        /// <summary>
        /// Holds whatever string was passed, including null or empty; nothing here checks it.
        /// </summary>
        public string NewComment { get { return newComment; } }
    }
}
