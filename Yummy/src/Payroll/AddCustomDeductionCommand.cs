/*
 * Represents a request to add a custom payroll deduction by title. Envelop wraps it with the org,
 * user and station under a fresh Guid. Accept builds the added event once the caller supplies the
 * deduction's numeric id.
 */
using System;
using Yummy.Types;

namespace Yummy.Payroll
{
  public class AddCustomDeductionCommand : IYummyCommand
  {
    public Guid Id { get; private set; }

    public string DeductionTitle
    {
      get;
      private set;
    }

    public AddCustomDeductionCommand(Guid id, string deductionTitle)
    {
      Id = id;
      DeductionTitle = deductionTitle;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
      return Envelope<AddCustomDeductionCommand>.Create(this, orgCode, username, stationName, Guid.NewGuid());
    }

    /// <summary>
    /// The numeric deductionId comes from the caller, so this can run only after that id exists.
    /// The event reuses this command's Id and title.
    /// </summary>
    public CustomDeductionAddedEvent Accept(int deductionId)
    {
      return new CustomDeductionAddedEvent(Id, deductionId, DeductionTitle);
    }
  }
}
