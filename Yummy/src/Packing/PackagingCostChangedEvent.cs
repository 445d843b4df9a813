/*
 * Event recording new outer and inner packaging costs for a punnet type id from an effective date.
 * SetPackagingCostCommand.Accept creates it with the command's id, and its fields line up with the
 * arguments PackagingCost takes.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing;

public class PackagingCostChangedEvent : IYummyEvent
{
    private readonly Guid id;
    private readonly DateTime effectiveDate;
    private readonly int punnetTypeId;
    private readonly decimal costPerOuter;
    private readonly decimal costPerInner;

    public PackagingCostChangedEvent(Guid id, DateTime effectiveDate, int punnetTypeId, decimal costPerOuter, decimal costPerInner)
    {
        this.id = id;
        this.effectiveDate = effectiveDate;
        this.punnetTypeId = punnetTypeId;
        this.costPerOuter = costPerOuter;
        this.costPerInner = costPerInner;
    }

    /// <summary>
    /// Passes no extra id to Envelope.Create, matching SetPackagingCostCommand.Envelop.
    /// </summary>
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<PackagingCostChangedEvent>.Create(this, orgCode, username, stationName);
    }
    /// <summary>
    /// Reports stream 101, while the other packing events in this namespace report 50, 60 or 90.
    /// </summary>
    public int EventStream => 101;
    public Guid Id => id;
    public DateTime EffectiveDate => effectiveDate;
    public int PunnetTypeId => punnetTypeId;
    public decimal CostPerOuter => costPerOuter;
    public decimal CostPerInner => costPerInner;
}
