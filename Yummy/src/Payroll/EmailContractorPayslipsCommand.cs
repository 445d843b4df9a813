/*
 * Represents a queued request to email one contractor's payslips for the pay period starting on a
 * given date. Once processing finishes, Accept records the process start and end times in the
 * emailed event.
 */
using System;
using Yummy.Types;

namespace Yummy.Payroll
{
  public class EmailContractorPayslipsCommand : IYummyQueuedCommand
  {
    /// <summary>
    /// The readonly fields are set once in the constructor and exposed only through getters.
    /// </summary>
    private readonly Guid id;
    private readonly DateTime payPeriodStart;
    private readonly int contractorId;

    public EmailContractorPayslipsCommand(Guid id, DateTime payPeriodStart, int contractorId)
    {
      this.id = id;
      this.payPeriodStart = payPeriodStart;
      this.contractorId = contractorId;
    }

    public ContractorPayslipsEmailedEvent Accept(DateTimeOffset processStart, DateTimeOffset processEnd)
    {
      // The event gets a new Guid. This command's id goes in as the fourth argument, so the event
      // can be traced back to the request.
      return new ContractorPayslipsEmailedEvent(Guid.NewGuid(),
        payPeriodStart, contractorId, id, processStart, processEnd);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
      // Unlike the plain commands, this Create overload takes no Guid argument.
      return Envelope<EmailContractorPayslipsCommand>.Create(this, orgCode, username, stationName);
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
