/*
 * Immutable event recording that a pallet was added to a sale, with an optional grower sale id
 * that may be null. Envelop passes the sale guid along with the caller's organisation code, user
 * and station.
 */
using System;
using Yummy.Types;

namespace Yummy.Sales
{
    public class PalletAddedToSaleEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly Guid palletGuid;
        private readonly Guid saleGuid;
        private readonly int? growerSaleId;

        /// <summary>
        /// Sale guid comes before pallet guid; both are Guid, so swapping them still compiles.
        /// </summary>
        public PalletAddedToSaleEvent(Guid id, Guid saleGuid, Guid palletGuid, int? growerSaleId)
        {
            this.id = id;
            this.saleGuid = saleGuid;
            this.palletGuid = palletGuid;

            this.growerSaleId = growerSaleId;
        }

        public IEnvelope Envelop(String orgCode, String username, String stationName)
        {
            return Envelope<PalletAddedToSaleEvent>.Create(this, orgCode, username, stationName, saleGuid);
        }

        public int EventStream { get { return 60; } }

        public Guid Id { get { return id; } }
        public Guid SaleGuid { get { return saleGuid; } }
        public Guid PalletGuid { get { return palletGuid; } }
        public int? GrowerSaleId { get { return growerSaleId; } }
    }
}
