/*
 * Summarises one weigh-in for a unit, carrying gross and net weights, a tray count and the tag
 * sequences. Protobuf-net serializes it with explicit tags 1 to 18. ContainerCount uses the tray
 * list when there is one and otherwise the truncated FullTrayCount, raised from 0 to 1. The
 * per-tray averages and GetTrays both rely on that count. IsProbablyFullPicking judges a set of
 * weigh-ins by how many distinct per-tray net weights they show.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Work;

namespace Yummy.Picking;

[ProtoContract]
public class PickingWeighInStats
{
    private PickingWeighInStats() { }

    public PickingWeighInStats(Guid weighInId, int employeeId, DateTime weighedAt, string stationName, int fieldNumber, int? cage, string divisionCode, int locationId, int unitId, string unitName, bool isRubbish, decimal grossWeight, decimal netWeight, float fullTrayCount, float innerCount, PickTable table)
    {
        WeighInId = weighInId;
        EmployeeId = employeeId;
        WeighedAt = weighedAt;
        StationName = stationName;
        FieldNumber = fieldNumber;
        Cage = cage;
        DivisionCode = divisionCode;
        LocationId = locationId;
        UnitId = unitId;
        UnitName = unitName;
        IsRubbish = isRubbish;
        GrossWeight = grossWeight;
        NetWeight = netWeight;
        FullTrayCount = fullTrayCount;
        InnerCount = innerCount;
        Table = table;
    }


    [ProtoMember(1)]
    public Guid WeighInId { get; private set; }

    [ProtoMember(2)]
    public int EmployeeId { get; private set; }

    [ProtoMember(3)]
    public DateTime WeighedAt { get; private set; }

    [ProtoMember(4)]
    public string StationName { get; private set; }

    [ProtoMember(5)]
    public int FieldNumber { get; private set; }

    [ProtoMember(6)]
    public int? Cage { get; private set; }

    [ProtoMember(7)]
    public string DivisionCode { get; private set; }

    [ProtoMember(8)]
    public int LocationId { get; private set; }

    [ProtoMember(9)]
    public int UnitId { get; private set; }

    [ProtoMember(10)]
    public string UnitName { get; private set; }

    [ProtoMember(11)]
    public bool IsRubbish { get; private set; }

    [ProtoMember(12)]
    public decimal GrossWeight { get; private set; }

    [ProtoMember(13)]
    public decimal NetWeight { get; private set; }

    [ProtoMember(14)]
    public float FullTrayCount { get; private set; }

    [ProtoMember(15)]
    public int[]? Trays { get; private set; }

    [ProtoMember(16)]
    public PickTable Table { get; private set; }

    /// <summary>
    /// Must be set when Table is PickBox or Teams, since WorkerTags and TeamTags call Select on it
    /// and LINQ throws on a null source.
    /// </summary>
    [ProtoMember(17)]
    public int[]? Sequences { get; private set; }

    [ProtoMember(18)]
    public float InnerCount { get; private set; }

    /// <summary>
    /// With gross 12.6 and FullTrayCount 3.7 and no trays, ContainerCount is 3, so the average is
    /// 4.2.
    /// </summary>
    public decimal TrayGrossWeightAvg => GrossWeight / ContainerCount;
    public decimal TrayNetWeightAvg => NetWeight / ContainerCount;
    public string[] WorkerTags => Table == PickTable.PickBox ? Sequences!.Select(a => WorkerTag.MakeWorkerTagLabel(EmployeeId, a)!.Value).ToArray() : Array.Empty<string>();
    public string[] TeamTags => Table == PickTable.Teams ? Sequences!.Select(a => TeamTag.MakeTeamTagLabel(EmployeeId, LocationId, a)!.Value).ToArray() : Array.Empty<string>();
    /// <summary>
    /// The cast truncates toward zero, so 0.9 becomes 0 and then 1, keeping the averages from
    /// dividing by zero. A negative FullTrayCount stays negative.
    /// </summary>
    public int ContainerCount { get { if (Trays == null || Trays.Length == 0) return (int)FullTrayCount == 0 ? 1 : (int)FullTrayCount; else return Trays.Length; } }

    public void SetTrays(IEnumerable<int> trays)
    {
        Trays = trays.ToArray();
    }

    public IEnumerable<int> GetTrays()
    {
        if (Trays == null || Trays.Length == 0)
            return Enumerable.Repeat(UnitId, int.Abs(ContainerCount));
        return Trays;
    }

    public void SetSequences(IEnumerable<int> sequences)
    {
        Sequences = sequences.ToArray();
    }

    public static bool IsProbablyFullPicking(IEnumerable<PickingWeighInStats> weights)
    {
        int weightCount = weights.Count();
        // Rounds each tray's net average to two decimals before counting distinct values. The
        // sequence is enumerated more than once.
        int uniqueWeightCount = weights.Select(a => decimal.Round(a.TrayNetWeightAvg, 2)).Distinct().Count();
        if (weightCount == 0)
            return true;
        // The rules are checked in order: 30 weigh-ins with 6 distinct weights pass the second
        // rule, while 60 with 8 fail the third, which needs more than 10.
        if (weightCount < 5 && uniqueWeightCount > 2)
            return true;
        if (weightCount < 50 && uniqueWeightCount > 5)
            return true;
        return weightCount > 20 && uniqueWeightCount > 10;
    }
}
