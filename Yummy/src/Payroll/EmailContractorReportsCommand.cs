/*
 * Represents a queued request to email reports for one contractor and a pay period start date. It
 * holds three readonly values and offers no Accept step.
 */
using System;
using Yummy.Types;

namespace Yummy.Payroll
{
  public class EmailContractorReportsCommand : IYummyQueuedCommand
  {
    private readonly Guid id;
    private readonly DateTime payPeriodStart;
    private readonly int contractorId;

    public EmailContractorReportsCommand(Guid id, DateTime payPeriodStart, int contractorId)
    {
      this.id = id;
      this.payPeriodStart = payPeriodStart;
      this.contractorId = contractorId;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
      // Envelop passes no Guid, the same as the other queued commands.
      return Envelope<EmailContractorReportsCommand>.Create(this, orgCode, username, stationName);
    }

    public Guid Id
    {
      get { return id; }
    }

    public DateTime PayPeriodStart
    {
      get { return payPeriodStart; }
    }

    public int ContractorId
    {
      get { return contractorId; }
    }
  }
}
