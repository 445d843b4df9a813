/*
 * Immutable event recording that posting a sale failed, with a free-text reason. Like the other
 * sale events, it is enveloped under the sale's guid.
 */
using System;
using Yummy.Types;

namespace Yummy.Sales
{
    public class PostSaleFailedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly Guid saleGuid;
        private readonly string reason;

        public PostSaleFailedEvent(Guid id, Guid saleGuid, string reason)
        {
            this.id = id;
            this.saleGuid = saleGuid;
            this.reason = reason;
        }

        public IEnvelope Envelop(String orgCode, String username, String stationName)
        {
            return Envelope<PostSaleFailedEvent>.Create(this, orgCode, username, stationName, saleGuid);
        }

        /// <summary>
        /// Same fixed stream number as every other sale event in these files.
        /// </summary>
        public int EventStream { get { return 60; } }

        public Guid Id { get { return id; } }
        public Guid SaleGuid { get { return saleGuid; } }
        public string Reason { get { return reason; } }
    }
}
