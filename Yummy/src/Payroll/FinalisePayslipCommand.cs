/*
 * Represents a request to finalise one payslip by its numeric id, sent under an envelope with a
 * fresh Guid.
 */
using ProtoBuf;
using System;
using Yummy.Types;

namespace Yummy.Payroll
{
  /// <summary>
  /// Because the constructor is skipped when protobuf deserializes, the public setters fill the
  /// values.
  /// </summary>
  [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
  public class FinalisePayslipCommand : IYummyCommand
  {
    public Guid Id { get; set; }

    public int PayslipId
    {
      get;
      set;
    }

    public FinalisePayslipCommand(Guid id, int payslipId)
    {
      Id = id;
      PayslipId = payslipId;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
      return Envelope<FinalisePayslipCommand>.Create(this, orgCode, username, stationName, Guid.NewGuid());
    }
  }
}
