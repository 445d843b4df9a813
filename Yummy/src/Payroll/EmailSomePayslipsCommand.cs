/*
 * Represents a queued request to email a chosen set of payslips by id. It has no Accept step.
 */
using System;
using Yummy.Types;

namespace Yummy.Payroll
{
  public class EmailSomePayslipsCommand : IYummyQueuedCommand
  {
    private readonly Guid id;
    /// <summary>
    /// The array reference is kept and returned as is, so a caller who changes it changes the
    /// command too.
    /// </summary>
    private readonly int[] payslipIds;

    public EmailSomePayslipsCommand(Guid id, int[] payslipIds)
    {
      this.id = id;
      this.payslipIds = payslipIds;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
      return Envelope<EmailSomePayslipsCommand>.Create(this, orgCode, username, stationName);
    }

    public Guid Id
    {
      get { return id; }
    }

    public int[] PayslipIds
    {
      get { return payslipIds; }
    }
  }
}
