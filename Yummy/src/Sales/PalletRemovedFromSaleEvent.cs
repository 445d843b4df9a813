/*
 * Immutable event recording that a pallet was taken off a sale. Unlike the add event, it carries
 * no grower sale id.
 */
using System;
using Yummy.Types;

namespace Yummy.Sales
{
    public class PalletRemovedFromSaleEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly Guid palletGuid;
        private readonly Guid saleGuid;

        /// <summary>
        /// Sale guid comes before pallet guid; both are Guid, so the compiler will not catch them
        /// swapped.
        /// </summary>
        public PalletRemovedFromSaleEvent(Guid id, Guid saleGuid, Guid palletGuid)
        {
            this.id = id;
            this.saleGuid = saleGuid;
            this.palletGuid = palletGuid;
        }

        public IEnvelope Envelop(String orgCode, String username, String stationName)
        {
            return Envelope<PalletRemovedFromSaleEvent>.Create(this, orgCode, username, stationName, saleGuid);
        }

        public int EventStream { get { return 60; } }

        public Guid Id { get { return id; } }
        public Guid SaleGuid { get { return saleGuid; } }
        public Guid PalletGuid { get { return palletGuid; } }
    }
}
