/*
 * Holds one outgoing mail as read-only address, text and attachment-path data. Mailout copies it
 * field by field into a System.Net.Mail.MailMessage when sending. One constructor takes single
 * addresses and wraps each in a one-element array, and the other takes arrays and keeps them as
 * given.
 */
using System.Linq;
using System.Net.Mail;

namespace ZensaRix.Utils
{
    public class EmailMessage
    {
        private readonly MailAddress[] to;
        private readonly MailAddress[] cc;
        private readonly MailAddress[] bcc;
        private readonly MailAddress from;
        private readonly MailAddress[] replyTo;
        private readonly string subject;
        private readonly string body;
        private readonly string[] attachments;

        /// <summary>
        /// Convenience form for one recipient of each kind. cc and bcc become empty arrays when
        /// null, so their loops in Mailout add nothing. to and replyTo are always wrapped as
        /// passed.
        /// </summary>
        public EmailMessage(
            MailAddress to,
            MailAddress cc,
            MailAddress bcc,
            MailAddress from,
            MailAddress replyTo,
            string subject,
            string body,
            string[] attachments)
        {
            this.to = new MailAddress[] { to };
            if (cc != null)
            {
                this.cc = new MailAddress[] { cc };
            }
            else
            {
                this.cc = new MailAddress[0];
            }
            if (bcc != null)
            {
                this.bcc = new MailAddress[] { bcc };
            }
            else
            {
                this.bcc = new MailAddress[0];
            }
            this.from = from;
            this.replyTo = new MailAddress[] { replyTo };
            this.subject = subject;
            this.body = body;
            this.attachments = attachments;
        }

        /// <summary>
        /// Stores the caller's arrays themselves, not copies, so later changes to those arrays show
        /// through the properties.
        /// </summary>
        public EmailMessage(
            MailAddress[] to,
            MailAddress[] cc,
            MailAddress[] bcc,
            MailAddress from,
            MailAddress[] replyTo,
            string subject,
            string body,
            string[] attachments)
        {
            this.to = to;
            this.cc = cc;
            this.bcc = bcc;
            this.from = from;
            this.replyTo = replyTo;
            this.subject = subject;
            this.body = body;
            this.attachments = attachments;
        }



        public MailAddress[] To => to;

        public MailAddress[] Cc => cc;

        public MailAddress[] Bcc => bcc;

        public MailAddress From => from;

        public MailAddress[] ReplyTo => replyTo;

        public string Subject => subject;

        public string Body => body;

        /// <summary>
        /// Holds file paths, and Mailout opens each one as an Attachment when it builds the
        /// message.
        /// </summary>
        public string[]? Attachments => attachments;
    }
}
