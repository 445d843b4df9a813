/*
 * Immutable event recording that a sale was posted. The posting time is a DateTimeOffset, so its
 * UTC offset is kept, and Envelop keys the event by the sale guid.
 */
using System;
using Yummy.Types;

namespace Yummy.Sales
{
    public class SalePostedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly Guid saleGuid;
        private readonly DateTimeOffset datePosted;

        public SalePostedEvent(Guid id, Guid saleGuid, DateTimeOffset datePosted)
        {
            this.id = id;
            this.saleGuid = saleGuid;
            this.datePosted = datePosted;
        }

        public IEnvelope Envelop(String orgCode, String username, String stationName)
        {
            return Envelope<SalePostedEvent>.Create(this, orgCode, username, stationName, saleGuid);
        }

        /// <summary>
        /// Same fixed stream number as every other sale event here.
        /// </summary>
        public int EventStream { get { return 60; } }

        public Guid Id { get { return id; } }
        public Guid SaleGuid { get { return saleGuid; } }
        public DateTimeOffset DatePosted { get { return datePosted; } }
    }
}
