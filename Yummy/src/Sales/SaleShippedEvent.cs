/*
 * Immutable event recording that a sale was shipped. The shipping time is a DateTimeOffset, so the
 * offset it was recorded in is kept alongside it.
 */
using System;
using Yummy.Types;

namespace Yummy.Sales
{
    public class SaleShippedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly Guid saleGuid;
        private readonly DateTimeOffset dateShipped;

        public SaleShippedEvent(Guid id, Guid saleGuid, DateTimeOffset dateShipped)
        {
            this.id = id;
            this.saleGuid = saleGuid;
            this.dateShipped = dateShipped;
        }

        public IEnvelope Envelop(String orgCode, String username, String stationName)
        {
            // The sale guid is the final argument to Envelope.Create, as in the other sale events.
            return Envelope<SaleShippedEvent>.Create(this, orgCode, username, stationName, saleGuid);
        }

        public int EventStream { get { return 60; } }

        public Guid Id { get { return id; } }
        public Guid SaleGuid { get { return saleGuid; } }
        public DateTimeOffset DateShipped { get { return dateShipped; } }
    }
}
