/*
 * Represents a request to delete one payslip item. It carries the item id and its parent payslip
 * id, is enveloped under a fresh Guid, and has no Accept step.
 */
using System;
using Yummy.Types;

namespace Yummy.Payroll
{
  public class DeletePayslipItemCommand : IYummyCommand
  {
    public Guid Id { get; set; }

    public int PayslipItemId { get; set; }

    /// <summary>
    /// The parent payslip id travels with the item id, so handlers get both values without a
    /// lookup.
    /// </summary>
    public int PayslipId  { get; set; }

    public DeletePayslipItemCommand(Guid id, int payslipItemId, int payslipId)
      : base()
    {
      Id = id;
      PayslipItemId = payslipItemId;
      PayslipId = payslipId;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
      return Envelope<DeletePayslipItemCommand>
        .Create(this, orgCode, username, stationName, Guid.NewGuid());
    }
  }
}
