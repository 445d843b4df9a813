/*
 * Represents a queued request to email a year's payment summaries for one contractor. Accept turns
 * it into the sent event, stamped with the processing window the caller supplies.
 */
using ProtoBuf;
using System;
using Yummy.Types;

namespace Yummy.Payroll
{
  /// <summary>
  /// With AllFields, protobuf serializes the private readonly fields directly. SkipConstructor
  /// means deserialization fills them without running the constructor.
  /// </summary>
  [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
  public class EmailPaymentSummariesCommand : IYummyQueuedCommand
  {
    private readonly Guid id;
    private readonly YummyYear year;
    private readonly int contractorId;

    public EmailPaymentSummariesCommand(Guid id, YummyYear year, int contractorId)
    {
      this.id = id;
      this.year = year;
      this.contractorId = contractorId;
    }

    public PaymentSummariesSentEvent Accept(DateTimeOffset processStart, DateTimeOffset processEnd)
    {
      // The event reuses this command's id instead of a new Guid, next to the year, contractor and
      // the two DateTimeOffset bounds.
      return new PaymentSummariesSentEvent(id, year, contractorId, processStart, processEnd);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
      return Envelope<EmailPaymentSummariesCommand>.Create(this, orgCode, username, stationName);
    }

    public Guid Id
    {
      get { return id; }
    }

    public YummyYear Year
    {
      get { return year; }
    }

    public int ContractorId
    {
      get { return contractorId; }
    }
  }
}
