/*
 * Immutable event recording that a payment was removed from a sale. The payment is named by an
 * integer id, while the sale is named by its guid.
 */
using System;
using Yummy.Types;

namespace Yummy.Sales
{
    public class SalePaymentDeletedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly Guid saleGuid;
        private readonly int salePaymentId;

        public SalePaymentDeletedEvent(Guid id, Guid saleGuid,  int salePaymentId)
        {
            this.id = id;
            this.saleGuid = saleGuid;
            this.salePaymentId = salePaymentId;
        }

        public IEnvelope Envelop(String orgCode, String username, String stationName)
        {
            // Enveloped under the sale guid, not the payment id, with the caller's organisation,
            // user and station.
            return Envelope<SalePaymentDeletedEvent>.Create(this, orgCode, username, stationName, saleGuid);
        }

        public int EventStream { get { return 60; } }

        public Guid Id { get { return id; } }
        public Guid SaleGuid { get { return saleGuid; } }
        public int SalePaymentId { get { return salePaymentId; } }
    }
}
