/*
 * Immutable event recording that a sale was opened, with its primary information. It has the same
 * shape as the info-changed event but also implements IStayLocal, the only event in these files to
 * do so.
 */
using System;
using Yummy.Types;

namespace Yummy.Sales
{
    public class SaleOpenedEvent : IYummyEvent, IStayLocal
    {
        private readonly Guid id;
        private readonly SalePrimeInfo info;

        public SaleOpenedEvent(Guid id, SalePrimeInfo info)
        {
            this.id = id;
            this.info = info;
        }

        public IEnvelope Envelop(String orgCode, String username, String stationName)
        {
            return Envelope<SaleOpenedEvent>.Create(this, orgCode, username, stationName, info.SaleGuid);
        }

        public int EventStream { get { return 60; } }

        public Guid Id { get { return id; } }
        public SalePrimeInfo Info {  get { return info; } }
    }
}
