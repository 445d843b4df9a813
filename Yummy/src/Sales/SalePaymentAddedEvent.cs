/*
 * Immutable event recording a payment added to a sale, carrying the full SalePayment. Envelop keys
 * it by the sale guid with the caller's organisation, user and station.
 */
using System;
using Yummy.Types;

namespace Yummy.Sales
{
    public class SalePaymentAddedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly Guid saleGuid;
        /// <summary>
        /// The matching delete event names a payment by an int id, not by this object.
        /// </summary>
        private readonly SalePayment salePayment;

        public SalePaymentAddedEvent(Guid id, Guid saleGuid,  SalePayment salePayment)
        {
            this.id = id;
            this.saleGuid = saleGuid;
            this.salePayment = salePayment;
        }

        public IEnvelope Envelop(String orgCode, String username, String stationName)
        {
            return Envelope<SalePaymentAddedEvent>.Create(this, orgCode, username, stationName, saleGuid);
        }

        public int EventStream { get { return 60; } }

        public Guid Id { get { return id; } }
        public Guid SaleGuid { get { return saleGuid; } }
        public SalePayment SalePayment { get { return salePayment; } }
    }
}
