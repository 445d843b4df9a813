/*
 * Holds the SMTP host, port and login values that Mailout reads to create and authenticate each
 * SmtpClient.
 */
namespace ZensaRix.Utils
{
    public class SmtpSettings
    {
        private readonly string smtpHost;
        private readonly int smtpPort;
        private readonly string smtpUser;
        private readonly string smtpPass;

        public SmtpSettings(
            string host,
            int port,
            string user,
            string pass)
        {
            smtpHost = host;
            smtpPort = port;
            smtpUser = user;
            smtpPass = pass;
        }

        public string Host => smtpHost;

        public int Port => smtpPort;

        /// <summary>
        /// When this is null, Mailout sets no credentials and the password goes unused.
        /// </summary>
        public string Username => smtpUser;

        public string Password => smtpPass;
    }
}
