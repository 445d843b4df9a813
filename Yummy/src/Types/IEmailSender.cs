/*
 * Sends an email message; nothing is returned to the caller.
 */
namespace Yummy.Types
{
    public interface IEmailSender
    {
        void Send(EmailMessage email);
    }
}
