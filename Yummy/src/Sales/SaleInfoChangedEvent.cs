/*
 * Immutable event recording new primary information for a sale. The sale guid is read from that
 * SalePrimeInfo rather than held separately.
 */
using System;
using Yummy.Types;

namespace Yummy.Sales
{
    public class SaleInfoChangedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly SalePrimeInfo info;

        public SaleInfoChangedEvent(Guid id, SalePrimeInfo info)
        {
            this.id = id;
            this.info = info;
        }

        public IEnvelope Envelop(String orgCode, String username, String stationName)
        {
            return Envelope<SaleInfoChangedEvent>.Create(this, orgCode, username, stationName, info.SaleGuid);
        }

        /// <summary>
        /// Same fixed stream number as the other sale events here.
        /// </summary>
        public int EventStream { get { return 60; } }

        public Guid Id { get { return id; } }
        public SalePrimeInfo Info {  get { return info; } }
    }
}
