/*
 * Holds one unit's picking totals in kilograms, outers and inners, plus a pay basis and a rate,
 * and derives the payable quantity and cost from them. PayBy picks the quantity the rate applies
 * to: 0 is kg, 1 is outers, 2 is inners, and any other value falls back to kg. SetPayBy changes
 * the basis while carrying the current total cost across, so the rate is recalculated rather than
 * kept. TogglePayBy builds on it by cycling the basis, and ToWorkSessionUnit hands the totals on
 * as a WorkSessionUnit. Protobuf-net serializes the nine stored properties by explicit tags, and
 * the computed ones are ignored.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Linq;

namespace Yummy.Picking;

[ProtoContract]
public class PickingUnitStats
{
    private PickingUnitStats() { }

    public PickingUnitStats(int unitId, string unitName, decimal kgsPicked, decimal outersPicked, decimal innersPicked, int payBy, decimal? rate, string outerContainerName, string innerContainerName)
    {
        UnitId = unitId;
        UnitName = unitName;
        KgsPicked = kgsPicked;
        OutersPicked = outersPicked;
        InnersPicked = innersPicked;
        PayBy = payBy;
        Rate = rate;
        OuterContainerName = outerContainerName;
        InnerContainerName = innerContainerName;
    }

    [ProtoMember(1)]
    public int UnitId { get; private set; }

    [ProtoMember(2)]
    public string UnitName { get; private set; }

    [ProtoMember(3)]
    public decimal KgsPicked { get; private set; }

    [ProtoMember(4)]
    public decimal OutersPicked { get; private set; }

    [ProtoMember(5)]
    public decimal InnersPicked { get; private set; }

    [ProtoMember(6)]
    public int PayBy { get; private set; }

    [ProtoMember(7)]
    public decimal? Rate { get; private set; }

    [ProtoMember(8)]
    public string OuterContainerName { get; private set; }

    [ProtoMember(9)]
    public string InnerContainerName { get; private set; }

    [ProtoIgnore]
    public decimal PayableQty => PayBy switch
    {
        0 => KgsPicked,
        1 => OutersPicked,
        2 => InnersPicked,
        _ => KgsPicked
    };

    /// <summary>
    /// Multiplication binds tighter than ??, so this is (PayableQty * Rate) ?? 0, and a null Rate
    /// gives a cost of 0.
    /// </summary>
    [ProtoIgnore]
    public decimal Cost => PayableQty * Rate ?? 0;

    [ProtoIgnore]
    public bool HasInners => !string.IsNullOrEmpty(InnerContainerName) && InnersPicked > 0;

    public void TogglePayBy(int rounding)
    {
        int newPayBy = PayBy;
        // Cycles 0 to 1 to 2 and back to 0; any value of 2 or more restarts at 0.
        if (newPayBy >= 2)
            newPayBy = 0;
        else
            newPayBy++;
        // Skips the inner basis when there are no inners, so 1 goes straight to 0.
        if (newPayBy == 2 && !HasInners)
            newPayBy = 0;

        SetPayBy(newPayBy, rounding);
    }

    public void SetRate(decimal? rate)
    {
        Rate = rate;
    }

    public void SetPayBy(int payBy, int rounding)
    {

        // Keeps the total cost: 100 kg at 2.00 costs 200, and switching to 40 outers gives 200 /
        // 40 = 5.00, rounded to the given number of decimals. A null rate or a zero new quantity
        // leaves the rate null.
        decimal? cost = PayableQty * Rate;
        PayBy = payBy;
        decimal? newRate = PayableQty == 0 || cost == null ? null : decimal.Round(cost.Value / PayableQty, rounding);
        Rate = newRate;
    }

    public Yummy.Performance.WorkSessionUnit ToWorkSessionUnit()
    {
        List<Yummy.Performance.PayVariantQuantity> payVariantQuantities = new List<Yummy.Performance.PayVariantQuantity>();
        // Kg and outers are always listed, and inners only when HasInners, with indexes matching
        // the PayBy values.
        payVariantQuantities.Add(new Performance.PayVariantQuantity(0, "kg", KgsPicked));
        payVariantQuantities.Add(new Performance.PayVariantQuantity(1, OuterContainerName!, OutersPicked));
        if (HasInners)
            payVariantQuantities.Add(new Performance.PayVariantQuantity(2, InnerContainerName!, InnersPicked));

        return new Yummy.Performance.WorkSessionUnit(UnitId, UnitName, payVariantQuantities.ToArray(), PayBy, Rate);
    }
}
