/*
 * Collects crash messages in a queue and mails them as digests. The first EventCrash starts a loop
 * that drains the queue, sends one email for the batch and then waits ten minutes before draining
 * again. The loop is started without being awaited, and it sets the run flag before its first
 * await, so later calls do not start a second loop. Its first pass runs before the first delay, so
 * the first crash is handed to the email sender during that call.
 */
using System.Collections.Concurrent;
using Yummy.Logging;

namespace Yummy.Types;

public class CrashHandler
{
  private int count;
  private readonly IEmailSender emailSender;
  private TimeSpan digestSpan = TimeSpan.FromMinutes(10);
  private readonly ConcurrentQueue<CrashMessage> crashQ;
  private volatile bool run;
  public CrashHandler(IEmailSender emailSender)
  {
    this.emailSender = emailSender;
    this.crashQ = new ConcurrentQueue<CrashMessage>();
  }

  public Task EventCrash(IEnvelope<CrashMessage> msg)
  {
    crashQ.Enqueue(msg.TBody);
    if (!run)
    {
      loop();
    }
    return Task.CompletedTask;
  }

  private async Task loop()
  {
    run = true;
    var crashes = new List<CrashMessage>();
    while (run)
    {
      crashes.Clear();
      while (crashQ.TryDequeue(out var crash))
      {
        count++;
        crashes.Add(crash);
      }

      if (crashes.Count > 0)
      {
        try
        {
          sendOneEmail(crashes);
        }
        catch (Exception)
        {
          // keep the digest loop running when one send fails
        }
      }

      await Task.Delay(digestSpan).ConfigureAwait(false);
    }
  }

  private void sendOneEmail(IEnumerable<CrashMessage> crashes)
  {
    // The subject carries the batch size, e.g. "crashes:3", and the body has one line per crash.
    EmailMessage e = new EmailMessage(new System.Net.Mail.MailAddress("crash@alerts.example"), null, null,
      new System.Net.Mail.MailAddress("donotreply@alerts.example"), 
      new System.Net.Mail.MailAddress("support@alerts.example"),
      $"crashes:{crashes.Count()}",
      string.Join("\r\n", crashes.Select(c => c.MessageDetails + " " +c.ErrorMessage)), null);
    emailSender.Send(e);
  }
}
