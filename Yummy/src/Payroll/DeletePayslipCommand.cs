/*
 * Represents a request to delete one payslip by its numeric id. It is sent through an envelope
 * with a fresh Guid and has no Accept step.
 */
using ProtoBuf;
using System;
using Yummy.Types;

namespace Yummy.Payroll
{
  /// <summary>
  /// The constructor is skipped when protobuf deserializes, so the public setters are what fill Id
  /// and PayslipId.
  /// </summary>
  [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
  public class DeletePayslipCommand : IYummyCommand
  {
    public Guid Id { get; set; }

    public int PayslipId
    {
      get;
      set;
    }

    public DeletePayslipCommand(Guid id, int payslipId)
      : base()
    {
      Id = id;
      PayslipId = payslipId;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
      return Envelope<DeletePayslipCommand>.Create(this, orgCode, username, stationName, Guid.NewGuid());
    }
  }
}
