/*
 * Holds the addresses, subject, body and attachments of one outgoing email, and parses address
 * strings into MailAddress values. The single-address constructor wraps each address in a
 * one-element array and turns a null Cc or Bcc into an empty array. The array constructor stores
 * the arrays it is given. Both constructors turn null attachments into an empty array.
 */
using System.Net.Mail;
using Yummy.Employees;
using Yummy.Logging;

namespace Yummy.Types;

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
    private readonly bool processBodyAsHtml;

    public EmailMessage(MailAddress to, MailAddress? cc, MailAddress? bcc, MailAddress from, MailAddress replyTo,
        string subject, string body, string[]? attachments, bool processBodyAsHtml = false)
    {
        this.to = new[] { to };
        if (cc != null)
        {
            this.cc = new[] { cc };
        }
        else
        {
            this.cc = new MailAddress[0];
        }
        if (bcc != null)
        {
            this.bcc = new[] { bcc };
        }
        else
        {
            this.bcc = new MailAddress[0];
        }
        this.from = from;
        this.replyTo = new[] { replyTo };
        this.subject = subject;
        this.body = body;
        // Null attachments become empty so that callers can iterate over them without a check.
        this.attachments = attachments ?? new string[0];
        this.processBodyAsHtml = processBodyAsHtml;
    }

    /// <summary>
    /// Unlike the single-address constructor, this one keeps a null Cc or Bcc as null.
    /// </summary>
    public EmailMessage(MailAddress[] to, MailAddress[] cc, MailAddress[] bcc, MailAddress from, MailAddress[] replyTo,
        string subject, string body, string[]? attachments, bool processBodyAsHtml = false)
    {
        this.to = to;
        this.cc = cc;
        this.bcc = bcc;
        this.from = from;
        this.replyTo = replyTo;
        this.subject = subject;
        this.body = body;
        this.attachments = attachments ?? new string[0];
        this.processBodyAsHtml = processBodyAsHtml;
    }

    public MailAddress[] To => to;
    public MailAddress[] Cc => cc;
    public MailAddress[] Bcc => bcc;
    public MailAddress From => from;
    public MailAddress[] ReplyTo => replyTo;
    public string Subject => subject;
    public string? Body => body;
    public string[] Attachments => attachments;

    public bool ProcessBodyAsHtml => processBodyAsHtml;

    /// <summary>
    /// Invalid or empty entries are dropped without notice, so the result can be shorter than the
    /// input or even empty.
    /// </summary>
    public static MailAddress[] ParseAddresses(IEnumerable<string> emailAddresses, ILoggerFacade? log)
    {
        var result = new List<MailAddress>();
        foreach (var loc in emailAddresses)
        {
            var pr = ParseAddress(loc, log);
            if (pr.Success)
            {
                result.Add(pr.Result!);
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// Checks the address in three steps: a null or empty string fails with an empty message, then
    /// Employee.ValidateEmail must accept it, then the MailAddress constructor must not throw.
    /// </summary>
    public static ResultMessage<MailAddress?> ParseAddress(string emailAddress, ILoggerFacade? log,
        string? displayName = null)
    {
        if (string.IsNullOrEmpty(emailAddress))
        {
            return ResultMessage<MailAddress>.Fail("");
        }

        var (okEmail, emailFail) = Employee.ValidateEmail(emailAddress);
        if (!okEmail)
        {
            // A rejection by ValidateEmail is returned but not logged.
            return ResultMessage<MailAddress>.Fail("bad email: " + emailAddress + " - " + emailFail);
        }

        try
        {
            return ResultMessage.Succeed<MailAddress>(new MailAddress(emailAddress, displayName), "");
        }
        catch (Exception ex)
        {
            if (log != null)
            {
                // Only a failure from the MailAddress constructor is logged, and only when a
                // logger was given.
                log.LogWarning("bad email: " + emailAddress + " - " + ex.Message);
            }

            return ResultMessage<MailAddress>.Fail("bad email: " + emailAddress + " - " + ex.Message);
        }
    }
}
