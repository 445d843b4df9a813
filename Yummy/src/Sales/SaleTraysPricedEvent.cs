/*
 * Immutable event recording that a single price was set for a list of pallet tray guids on one
 * sale. Envelop keys it by the sale guid with the caller's organisation, user and station.
 */
using System;
using Yummy.Types;

namespace Yummy.Sales
{
    public class SaleTraysPricedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly Guid saleGuid;
        private readonly Guid[] palletTrayGuids;
        /// <summary>
        /// Nullable, so the event may carry the tray guids with no price at all.
        /// </summary>
        private readonly decimal? trayPrice;

        public SaleTraysPricedEvent(Guid id, Guid saleGuid, Guid[] palletTrayGuids, decimal? trayPrice)
        {
            this.id = id;
            this.saleGuid = saleGuid;
            this.palletTrayGuids = palletTrayGuids;
            this.trayPrice = trayPrice;
        }

        public IEnvelope Envelop(String orgCode, String username, String stationName)
        {
            return Envelope<SaleTraysPricedEvent>.Create(this, orgCode, username, stationName, saleGuid);
        }

        public int EventStream { get { return 60; } }

        public Guid Id { get { return id; } }
        public Guid SaleGuid { get { return saleGuid; } }
        public Guid[] PalletTrayGuids { get { return palletTrayGuids; } }
        public decimal? TrayPrice { get { return trayPrice; } }
    }
}
