/*
 * Immutable event recording that an invoice for a sale was emailed, with the To, Cc and Bcc
 * address lists and the sender. Envelop wraps it under the sale's guid together with the
 * organisation code, user and station passed in.
 */
using System;
using Yummy.Types;

namespace Yummy.Sales
{
    public class InvoiceEmailedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly Guid saleGuid;
        private readonly string[] emailTo;
        private readonly string[] emailCc;
        private readonly string[] emailBcc;
        private readonly string emailFrom;

        public InvoiceEmailedEvent(Guid id, Guid saleGuid, string[] emailTo, string[] emailCc, string[] emailBcc, string emailFrom)
        {
            this.id = id;
            this.saleGuid = saleGuid;
            
            this.emailTo = emailTo;
            this.emailCc = emailCc;
            this.emailBcc = emailBcc;
            this.emailFrom = emailFrom;
        }

        public IEnvelope Envelop(String orgCode, String username, String stationName)
        {
            // Passes the sale guid, not this event's own Id, as the final argument to
            // Envelope.Create.
            return Envelope<InvoiceEmailedEvent>.Create(this, orgCode, username, stationName, saleGuid);
        }

        /// <summary>
        /// Fixed stream number; every sale event in these files returns the same value.
        /// </summary>
        public int EventStream { get { return 60; } }

        public Guid Id { get { return id; } }
        public Guid SaleGuid { get { return saleGuid; } }
        public string[] EmailTo { get { return emailTo; } }
        public string[] EmailCc { get { return emailCc; } }
        public string[] EmailBcc { get { return emailBcc; } }
        public string EmailFrom { get { return emailFrom; } }
    }
}
