/*
 * Models packing work sessions: each session holds per-unit stats, and its kilo, outer and inner
 * totals, cost and rates are summed from each unit's pay variants. PackSessionPeriod adds these
 * totals up over a list of sessions. A unit's cost is the quantity for its current pay basis times
 * its rate, so switching basis recalculates the rate to keep that product. Apply edits a session's
 * times while keeping the start time's offset. Derived values are marked to be skipped by JSON and
 * protobuf serialization.
 */
using Newtonsoft.Json;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Performance;
using Yummy.Work;


namespace Yummy.Packing;

public class PackSession : ISessionStats
{
    public PackSession
    (
        int? sessionId
        , string sessionTitle
        , DateTime workDate
        , string divisionCode
        , string divisionName
        , int locationId
        , string locationName
        , int activityId
        , string activityName
        , int? contractorId
        , string contractorName
        , PackSessionStatsUnit[] unitStats
        , int workerCount
        , DateTimeOffset startTime
        , DateTimeOffset? finishTime
        , bool isOngoing
        , WorkSourceTable table
    )
    {
        SessionId = sessionId;
        SessionTitle = sessionTitle;
        WorkDate = workDate;
        DivisionCode = divisionCode;
        DivisionName = divisionName;
        LocationId = locationId;
        LocationName = locationName;
        ActivityId = activityId;
        ActivityName = activityName;
        ContractorId = contractorId;
        ContractorName = contractorName;
        UnitStats = unitStats;
        WorkerCount = workerCount;
        StartTime = startTime;
        FinishTime = finishTime;
        IsOngoing = isOngoing;
        Table = table;
    }

    public int? SessionId { get; private set; }
    public string SessionTitle { get; set; }
    public DateTime WorkDate { get; private set; }
    public string DivisionCode { get; private set; }
    public string DivisionName { get; private set; }
    public int LocationId { get; private set; }
    public string LocationName { get; private set; }
    public int ActivityId { get; private set; }
    public string ActivityName { get; private set; }
    public int? ContractorId { get; private set; }
    public string ContractorName { get; private set; }

    public PackSessionStatsUnit[] UnitStats { get; private set; }
    /// <summary>
    /// Array covariance lets the same array be returned as the interface type, so callers see this
    /// instance's units and not a copy.
    /// </summary>
    public ISessionStatsUnit[] GetUnits() => UnitStats;
    public int WorkerCount { get; private set; }

    public DateTimeOffset StartTime { get; private set; }
    public DateTimeOffset? FinishTime { get; private set; }
    public bool IsOngoing { get; private set; }
    public WorkSourceTable Table { get; private set; }

    [ProtoIgnore, JsonIgnore]
    public decimal KgsPacked => UnitStats.Sum(a => a.KgsPacked);
    [ProtoIgnore, JsonIgnore]
    public decimal OuterCount => UnitStats.Sum(a => a.OuterCount);
    [ProtoIgnore, JsonIgnore]
    public decimal InnerCount => UnitStats.Sum(a => a.InnerCount);
    /// <summary>
    /// A zero denominator gives null instead of throwing; for example, a cost of 50 over 200 kg
    /// gives a rate of 0.25.
    /// </summary>
    [ProtoIgnore, JsonIgnore]
    public decimal? KgRate => KgsPacked == 0 ? null : Cost / KgsPacked;
    [ProtoIgnore, JsonIgnore]
    public decimal? OuterRate => OuterCount == 0 ? null : Cost / OuterCount;
    [ProtoIgnore, JsonIgnore]
    public decimal? InnerRate => InnerCount == 0 ? null : Cost / InnerCount;
    [ProtoIgnore, JsonIgnore]
    public decimal? Cost => UnitStats.Sum(a => a.Cost);
    /// <summary>
    /// All is true for an empty sequence, so a session with no units counts as approved.
    /// </summary>
    [ProtoIgnore, JsonIgnore]
    public bool Approved => UnitStats.All(a => a.Rate != null);
    /// <summary>
    /// Groups units by outer container and picks the group with the most kilos; boxes 100 and 50
    /// against a crate at 120 give "box" at 150. An empty UnitStats gives null.
    /// </summary>
    [ProtoIgnore, JsonIgnore]
    public string HeaviestOuterName => UnitStats
        .GroupBy(u => u.OuterContainerName)
        .OrderByDescending(g => g.Sum(a => a.KgsPacked))
        .Select(g => new
        {
            g.Key,
            KgsPacked = g.Sum(a => a.KgsPacked)
        })
        .FirstOrDefault()?.Key;

    [ProtoIgnore, JsonIgnore]
    public string HeaviestInnerName => UnitStats
        .GroupBy(u => u.InnerContainerName)
        .OrderByDescending(g => g.Sum(a => a.KgsPacked))
        .Select(g => new
        {
            g.Key,
            KgsPacked = g.Sum(a => a.KgsPacked)
        })
        .FirstOrDefault()?.Key;

    /// <summary>
    /// A title with no activity name yields the title followed by a trailing space, since
    /// concatenating null adds nothing.
    /// </summary>
    [ProtoIgnore, JsonIgnore]
    public string SessionDescription => SessionTitle != null
        ? SessionTitle + " " + ActivityName
        : ActivityName ?? "";

    /// <summary>
    /// Carries only the identifying fields; names, times, stats and lunch are left out.
    /// </summary>
    public WorkSessionVars GetVars() => new(SessionId, SessionTitle, WorkDate, DivisionCode, LocationId, ActivityId, Table);

    /// <summary>
    /// Not set by the constructor, so it starts at 0 until SetLunch or Apply changes it.
    /// </summary>
    private double lunchHours;

    public double GetLunch() => lunchHours;
    public void SetLunch(double lunchHours) => this.lunchHours = lunchHours;

    /// <summary>
    /// Each time changes only when the message supplies it, and both times take the start's
    /// existing offset, so they stay in the same zone.
    /// </summary>
    public void Apply(SessionTimeSetEvent msg)
    {
        // using this tz, create a DTO with the same value specified in the message and the TZ of Start DTO
        if (msg.StartTime != null) StartTime = new DateTimeOffset(msg.StartTime.Value, StartTime.Offset);
        if (msg.FinishTime != null) FinishTime = new DateTimeOffset(msg.FinishTime.Value, StartTime.Offset);
        if (msg.LunchTime != null) lunchHours = msg.LunchTime.Value;
    }
}

public class PackSessionPeriod(IEnumerable<PackSession> dailyPackings) : List<PackSession>(dailyPackings)
{
    public PackSessionPeriod() : this([])
    {
    }

    public decimal TotalKilos => this.Sum(a => a.KgsPacked);
    public decimal TotalOuters => this.Sum(a => a.OuterCount);
    public decimal TotalInners => this.Sum(a => a.InnerCount);
    /// <summary>
    /// 2500 kg gives 2.5 tonnes.
    /// </summary>
    public decimal TotalTonnes => TotalKilos / 1000;
    public decimal? TotalCost => this.Sum(a => a.Cost);
    public decimal? AveragePayPerKg => TotalKilos == 0 ? null : TotalCost / TotalKilos;
    /// <summary>
    /// The cast truncates toward zero, so a cost of 95 over 10 outers gives 9, not 9.5.
    /// </summary>
    public int? AveragePayPerOuter => TotalOuters == 0 ? null : (int?)(TotalCost / TotalOuters);
}

public class PackSessionStatsUnit : ISessionStatsUnit
{
    public PackSessionStatsUnit
    (
        int unitId
        , string unitName
        , PayVariantQuantity[] payVariants
        , string outerContainerName
        , string innerContainerName
        , int payBy
        , decimal? rate
    )
    {
        UnitId = unitId;
        UnitName = unitName;
        PayVariants = payVariants;
        OuterContainerName = outerContainerName;
        InnerContainerName = innerContainerName;
        PayBy = payBy;
        Rate = rate;
    }

    public int UnitId { get; private set; }
    public string UnitName { get; private set; }

    public PayVariantQuantity[] PayVariants { get; private set; }
    public string OuterContainerName { get; private set; }
    public string InnerContainerName { get; private set; }
    public int PayBy { get; private set; }
    public decimal? Rate { get; private set; }

    /// <summary>
    /// Pay basis ids as used here: 0 means kilos, 1 means outers, 2 means inners.
    /// </summary>
    [JsonIgnore] public decimal KgsPacked => PayVariants.Where(a => a.PayById == 0).Sum(a => a.Quantity);
    [JsonIgnore] public decimal OuterCount => PayVariants.Where(a => a.PayById == 1).Sum(a => a.Quantity);
    [JsonIgnore] public decimal InnerCount => PayVariants.Where(a => a.PayById == 2).Sum(a => a.Quantity);
    /// <summary>
    /// Uses the first variant whose basis matches PayBy, and gives 0 when none matches.
    /// </summary>
    [JsonIgnore] public decimal PayableQty => PayVariants.FirstOrDefault(a => a.PayById == PayBy)?.Quantity ?? 0;
    [JsonIgnore] public string PayableVariantName => PayVariants.FirstOrDefault(a => a.PayById == PayBy)?.Name;
    /// <summary>
    /// The product is null when Rate is null, which the ?? turns into 0; for example, 200 kg at
    /// 0.30 gives 60.
    /// </summary>
    [JsonIgnore] public decimal Cost => PayableQty * Rate ?? 0;
    [JsonIgnore] public bool HasInners => !string.IsNullOrEmpty(InnerContainerName) && InnerCount > 0;

    public void TogglePayBy(int rounding)
    {
        var payBy = PayBy;
        // Wraps to the first variant's basis when the current basis is the last variant, and to
        // basis 0 when there is no variant at all, because FindIndex returns -1 for an empty
        // array. Otherwise it steps to the next variant's basis.
        var index = Array.FindIndex(PayVariants, a => a.PayById == PayBy);
        // If PayBy matches no variant and the array is not empty, index is -1 and the else branch
        // picks the first variant's basis.
        if (index >= PayVariants.Length - 1)
        {
            payBy = PayVariants.Length > 0 ? PayVariants[0].PayById : 0;
        }
        else
        {
            payBy = PayVariants[index + 1].PayById;
        }

        // Going through SetPayBy rescales the rate, so the unit's cost survives the toggle apart
        // from rounding.
        SetPayBy(payBy, rounding);
    }

    public void SetRate(decimal? rate) => Rate = rate;

    public void SetPayBy(int payBy, int rounding)
    {
        // Taken before PayBy changes, so it is the cost under the old basis.
        var oldTotal = PayableQty * Rate;

        PayBy = payBy;

        // update the rate
        var rate = PayableQty == 0 || oldTotal == null ? null : (decimal?)Math.Round(oldTotal.Value / PayableQty, rounding);
        Rate = rate;
    }
}
