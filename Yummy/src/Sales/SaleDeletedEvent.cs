/*
 * Immutable event recording a sale's deletion, identified by an integer sale id and an optional
 * sale guid.
 */
using System;
using Yummy.Types;

namespace Yummy.Sales
{
    public class SaleDeletedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly Guid? saleGuid;
        private readonly int saleId;

        public SaleDeletedEvent(Guid id, Guid? saleGuid, int saleId)
        {
            this.id = id;
            this.saleGuid = saleGuid;
            this.saleId = saleId;
        }

        public IEnvelope Envelop(String orgCode, String username, String stationName)
        {
            // The nullable guid is passed straight to Envelope.Create, so it may receive null
            // where other sale events always pass a guid.
            return Envelope<SaleDeletedEvent>.Create(this, orgCode, username, stationName, saleGuid);
        }

        public int EventStream { get { return 60; } }

        public Guid Id { get { return id; } }
        public Guid? SaleGuid { get { return saleGuid; } }
        public int SaleId { get { return saleId; } }
    }
}
