/*
 * Immutable event recording a charge added to a sale. It carries the whole SaleCharge object
 * rather than only an id, and Envelop keys it by the sale guid.
 */
using System;
using Yummy.Types;

namespace Yummy.Sales
{
    public class SaleChargeAddedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly Guid saleGuid;
        /// <summary>
        /// The deleted-charge event identifies a charge by its guid instead of carrying the object.
        /// </summary>
        private readonly SaleCharge saleCharge;

        public SaleChargeAddedEvent(Guid id, Guid saleGuid, SaleCharge saleCharge)
        {
            this.id = id;
            this.saleGuid = saleGuid;
            this.saleCharge = saleCharge;
        }

        public IEnvelope Envelop(String orgCode, String username, String stationName)
        {
            return Envelope<SaleChargeAddedEvent>.Create(this, orgCode, username, stationName, saleGuid);
        }

        public int EventStream { get { return 60; } }

        public Guid Id { get { return id; } }
        public Guid SaleGuid { get { return saleGuid; } }
        public SaleCharge SaleCharge { get { return saleCharge; } }
    }
}
