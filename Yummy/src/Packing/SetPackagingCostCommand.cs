/*
 * Command to set outer and inner packaging costs for a punnet type id from an effective date;
 * Accept copies every field, id included, into a PackagingCostChangedEvent.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing;

public class SetPackagingCostCommand : IYummyCommand
{
    private readonly Guid id;
    /// <summary>
    /// A DateTime, the same type PackagingCost compares when picking the entry in force on a given
    /// date.
    /// </summary>
    private readonly DateTime effectiveDate;
    private readonly int punnetTypeId;
    private readonly decimal costPerOuter;
    private readonly decimal costPerInner;

    public SetPackagingCostCommand(Guid id, DateTime effectiveDate, int punnetTypeId, decimal costPerOuter, decimal costPerInner)
    {
        this.id = id;
        this.effectiveDate = effectiveDate;
        this.punnetTypeId = punnetTypeId;
        this.costPerOuter = costPerOuter;
        this.costPerInner = costPerInner;
    }

    public PackagingCostChangedEvent Accept()
    {
        return new PackagingCostChangedEvent(id, effectiveDate, punnetTypeId, costPerOuter, costPerInner);
    }
    /// <summary>
    /// Unlike Accept, which keeps the id, Envelop passes no id to Envelope.Create, only org, user
    /// and station with the command.
    /// </summary>
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<SetPackagingCostCommand>.Create(this, orgCode, username, stationName);
    }
    public Guid Id => id;
    public DateTime EffectiveDate => effectiveDate;
    public int PunnetTypeId => punnetTypeId;
    public decimal CostPerOuter => costPerOuter;
    public decimal CostPerInner => costPerInner;
}
