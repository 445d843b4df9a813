/*
 * Represents a queued request to email payment summaries for a chosen set of employees in one
 * year. Accept passes the same values on, plus the processing window.
 */
using ProtoBuf;
using System;
using Yummy.Types;

namespace Yummy.Payroll
{
  [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
  public class EmailSomePaymentSummariesCommand : IYummyQueuedCommand
  {
    private readonly Guid id;
    private readonly YummyYear year;
    /// <summary>
    /// The array is stored as passed, not copied, so the EmployeeIds getter and the event share it
    /// with the caller. Later changes to the array show through in all of them.
    /// </summary>
    private readonly int[] employeeIds;

    public EmailSomePaymentSummariesCommand(Guid id, YummyYear year, int[] employeeIds)
    {
      this.id = id;
      this.year = year;
      this.employeeIds = employeeIds;
    }

    public SomePaymentSummariesSentEvent Accept(DateTimeOffset processStart, DateTimeOffset processEnd)
    {
      // The event reuses this command's id and the same employee array reference.
      return new SomePaymentSummariesSentEvent(id, year, employeeIds, processStart, processEnd);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
      return Envelope<EmailSomePaymentSummariesCommand>.Create(this, orgCode, username, stationName);
    }

    public Guid Id
    {
      get { return id; }
    }

    public YummyYear Year
    {
      get { return year; }
    }

    public int[] EmployeeIds
    {
      get { return employeeIds; }
    }
  }
}
