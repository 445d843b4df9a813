/*
 * Asks for a sale to be posted at a given time. It resolves either to a SalePostedEvent on
 * acceptance or to a PostSaleFailedEvent carrying a reason, and is enveloped under the sale's
 * guid.
 */
using System;
using Yummy.Types;

namespace Yummy.Sales
{
    public class PostSaleCommand : IYummyQueuedCommand
    {
        readonly Guid id;
        readonly Guid saleGuid;
        readonly DateTimeOffset datePosted;

        public PostSaleCommand(Guid id, Guid saleGuid, DateTimeOffset datePosted)
        {
            this.id = id;
            this.saleGuid = saleGuid;
            this.datePosted = datePosted;
        }

        public SalePostedEvent Accept()
        {
            // Event ids are new guids on every call and unrelated to the command id, so a retry
            // produces a different event id.
            return new SalePostedEvent(Guid.NewGuid(), saleGuid, datePosted);
        }

        public PostSaleFailedEvent Reject(string reason)
        {
            return new PostSaleFailedEvent(Guid.NewGuid(), saleGuid, reason);
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<PostSaleCommand>.Create(this, orgCode, username, stationName, saleGuid);
        }

        public Guid Id
        {
            get { return this.id; }
        }

        public Guid SaleGuid
        {
            get { return this.saleGuid; }
        }

        public DateTimeOffset DatePosted
        {
            get { return this.datePosted; }
        }
    }
}
