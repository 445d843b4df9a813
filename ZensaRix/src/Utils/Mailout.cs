/*
 * Sends a set of EmailMessage objects over SMTP in groups and records which ones succeeded or
 * failed. SendAllAsync splits the messages into groups of at most maxMessages and hands each group
 * to sendAFewAsync. sendAFewAsync opens one SmtpClient per group, converts every EmailMessage into
 * a MailMessage and sends them one at a time, pausing after each success. The two result lists
 * fill as sends finish and are read through FailedMessages and SuccessfulMessages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using Yummy.Logging;


namespace ZensaRix.Utils
{
    public class Mailout
    {
        private readonly ILoggerFacade logger;

        private readonly IEnumerable<EmailMessage> messages;
        private readonly SmtpSettings smtpSettings;
        private readonly List<EmailMessage> failedMessages;
        private readonly List<EmailMessage> successfulMessages;

        /// <summary>
        /// Sets the group size and the pause after each successful send. With 12 messages the
        /// groups are 5, 5 and 2, and each success waits 2000 ms.
        /// </summary>
        private readonly int maxMessages = 5;
        private readonly int milliSecondDelay = 2000;

        public Mailout(
            SmtpSettings settings,
            IEnumerable<EmailMessage> messages,
            ILoggerFacade logger)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            if (messages == null)
            {
                throw new ArgumentNullException("messages");
            }
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            this.smtpSettings = settings;
            this.messages = messages;
            this.logger = logger;
            this.failedMessages = new List<EmailMessage>();
            this.successfulMessages = new List<EmailMessage>();
        }

        public async Task<bool> SendAllAsync()
        {
            // The sequence is copied to an array once, so grouping can work by index and detect
            // the final message.
            EmailMessage[] amess = messages.ToArray();
            List<EmailMessage> afew = new List<EmailMessage>();

            for (int index = 0; index < amess.Length; ++index)
            {
                afew.Add(amess[index]);

                // A group is sent when it is full or when the last message is reached, so a short
                // final group still goes out.
                if (afew.Count >= maxMessages || index == amess.Length - 1)
                {
                    // Try to send next group of 5 emails
                  if (!await sendAFewAsync(afew.ToArray()))
                    {                        
                        // False means a whole group aborted. Later groups are not attempted, but
                        // messages already sent stay in successfulMessages.
                        return false; 
                    }

                    afew.Clear(); // ready for next group
                }

             
            }

            // Returns true only if every message succeeded, so a single per-message failure gives
            // false even though all groups ran. With no messages nothing is sent, and 0 equals 0
            // gives true.
            if (this.successfulMessages.Count == messages.Count())
                return true;
            else return false;
        }


        async Task<bool> sendAFewAsync(EmailMessage[] afew)
        { 
             try
            {
                using (var client = new SmtpClient(this.smtpSettings.Host, this.smtpSettings.Port))
                {
                    // Without a user name, the client's default credential settings are left as
                    // they are.
                    if (this.smtpSettings.Username != null)
                    {
                        client.UseDefaultCredentials = false;
                        client.Credentials = new System.Net.NetworkCredential(
                            this.smtpSettings.Username,
                            this.smtpSettings.Password);
                    }

                    foreach (EmailMessage m in afew)
                    {
                        var msg = new MailMessage();
                        foreach (MailAddress to in m.To)
                        {
                            msg.To.Add(to);
                        }
                        foreach (MailAddress cc in m.Cc)
                        {
                            msg.CC.Add(cc);
                        }
                        foreach (MailAddress bcc in m.Bcc)
                        {
                            msg.Bcc.Add(bcc);
                        }
                        msg.From = m.From;
                        foreach (MailAddress replyTo in m.ReplyTo)
                        {
                            msg.ReplyToList.Add(replyTo);
                        }
                        msg.Subject = m.Subject;
                        msg.Body = m.Body;
                        // Each path is opened as an attachment here. An exception while building
                        // the message is outside the inner try, so it ends the whole group through
                        // the outer catch.
                        foreach (string file in m.Attachments)
                        {
                            msg.Attachments.Add(new Attachment(file));
                        }

                        // Send the email message
                      
                        logger.Log($"Mailing {m.To[0].Address}", Category.Info, Priority.None);
                        // A failed send is logged and recorded, and the loop moves to the next
                        // message without the pause.
                        try
                        {
                            await client.SendMailAsync(msg);
                            this.successfulMessages.Add(m);
                            await Task.Delay(milliSecondDelay);

                        }
                        catch (Exception ex)
                        {
                            logger.Log(ex.Message, Category.Exception, Priority.None);
                            this.failedMessages.Add(m);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches any exception outside a single send, including one raised while building
                // a MailMessage, and makes SendAllAsync stop.
                logger.Log("Failed to create SmtpClient. " + ex.Message, Category.Info, Priority.None);
                return false;
            }
            return true;
        }



        public IEnumerable<EmailMessage> FailedMessages => this.failedMessages;

        public IEnumerable<EmailMessage> SuccessfulMessages => this.successfulMessages;
    }
}
