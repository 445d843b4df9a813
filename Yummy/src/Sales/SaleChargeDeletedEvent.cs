/*
 * Immutable event recording that a charge was removed from a sale, naming the charge only by its
 * guid. It is enveloped under the sale's guid with the caller's organisation, user and station.
 */
using System;
using Yummy.Types;

namespace Yummy.Sales
{
    public class SaleChargeDeletedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly Guid saleGuid;
        private readonly Guid saleChargeGuid;

        /// <summary>
        /// Both ids are Guid, so passing them in the wrong order still compiles.
        /// </summary>
        public SaleChargeDeletedEvent(Guid id, Guid saleGuid, Guid saleChargeGuid)
        {
            this.id = id;
            this.saleGuid = saleGuid;
            this.saleChargeGuid = saleChargeGuid;
        }

        public IEnvelope Envelop(String orgCode, String username, String stationName)
        {
            return Envelope<SaleChargeDeletedEvent>.Create(this, orgCode, username, stationName, saleGuid);
        }

        public int EventStream { get { return 60; } }

        public Guid Id { get { return id; } }
        public Guid SaleGuid { get { return saleGuid; } }
        public Guid SaleChargeGuid { get { return saleChargeGuid; } }
    }
}
