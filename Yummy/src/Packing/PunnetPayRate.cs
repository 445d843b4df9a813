/*
 * Value holding a punnet type's normal and penalised pay per punnet from an effective date;
 * setters are private, so values are fixed once built.
 */
using System;

namespace Yummy.Packing;

public class PunnetPayRate
{
    /// <summary>
    /// Private, so code outside the class must use the four-argument constructor.
    /// </summary>
    private PunnetPayRate() { }
    public PunnetPayRate(DateTime effectiveDate, int punnetTypeId, decimal payPerPunnet, decimal payPerPunnetPenalised)
    {
        EffectiveDate = effectiveDate;
        PunnetTypeId = punnetTypeId;
        PayPerPunnet = payPerPunnet;
        PayPerPunnetPenalised = payPerPunnetPenalised;
    }

    public DateTime EffectiveDate { get; private set; }
    public int PunnetTypeId { get; private set; }
    public decimal PayPerPunnet { get; private set; }
    public decimal PayPerPunnetPenalised { get; private set; }
}
