/*
 * Asks for a sale's invoice to be emailed to the given To, Cc and Bcc lists from one sender
 * address. When accepted it yields an InvoiceEmailedEvent carrying the same addresses, and it is
 * enveloped under the sale's guid so it travels with that sale.
 */
using System;
using Yummy.Types;

namespace Yummy.Sales
{
    public class EmailInvoiceCommand : IYummyQueuedCommand
    {

        readonly Guid id;
        readonly Guid saleGuid;
        /// <summary>
        /// The address arrays are stored and returned as given, without copying, so later changes
        /// by the caller show through the command and its event.
        /// </summary>
        readonly string[] emailTo;
        readonly string[] emailCc;
        readonly string[] emailBcc;
        readonly string emailFrom;

        public EmailInvoiceCommand(Guid id, Guid saleGuid, string[] emailTo, string[] emailCc, string[] emailBcc, string emailFrom)
        {
            this.id = id;
            this.saleGuid = saleGuid;
            this.emailTo = emailTo;
            this.emailCc = emailCc;
            this.emailBcc = emailBcc;
            this.emailFrom = emailFrom;
        }

        public InvoiceEmailedEvent Accept()
        {
            // Each call makes a fresh event id, so accepting twice yields two distinct events.
            return new InvoiceEmailedEvent(Guid.NewGuid(), saleGuid, emailTo, emailCc, emailBcc, emailFrom);
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<EmailInvoiceCommand>.Create(this, orgCode, username, stationName, saleGuid);
        }

        public Guid Id
        {
            get { return this.id; }
        }

        public Guid SaleGuid
        {
            get { return this.saleGuid; }
        }

        public string[] EmailTo
        {
            get { return emailTo; }
        }

        public string[] EmailCc
        {
            get { return emailCc; }
        }

        public string[] EmailBcc
        {
            get { return emailBcc; }
        }

        public string EmailFrom
        {
            get { return emailFrom; }
        }
    }
}
