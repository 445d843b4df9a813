/*
 * Merges several per-contractor session statistics that share a work session into one combined
 * session view. Header fields are read from the first entry, while worker counts, times and
 * rubbish are aggregated over all entries. Units are merged by WorkSessionUnit.GroupByUnit on
 * first use and cached as WorkSessionUnitVM objects. The payable variant and quantity come from
 * the unit group with the highest total cost. The static helpers build these views by grouping raw
 * stats by date, session, division, location and activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.List;
using Yummy.Picking;
using Yummy.Payroll;
using Yummy.Work;

namespace Yummy.Performance;

public class WorkSessionVM : IFullSessionStats
{
    private IEnumerable<ISessionStats> contractorStats;
    private WorkSessionUnitVM[] unitStats;
    private double lunchHours;
    
    /// <summary>
    /// Because every header property calls First(), an empty list is rejected here. The sequence is
    /// enumerated many times later, so callers pass lists.
    /// </summary>
    public WorkSessionVM(IEnumerable<ISessionStats> contractorStats)
    {
        this.contractorStats = contractorStats;
        if (contractorStats.Count() == 0)
        {
            throw new ArgumentException("can't use an empty list");
        }
    }

    public IEnumerable<ISessionStats> ContractorSessions => contractorStats;

    public WorkSessionUnitVM[] UnitVMs => createUnits();

    /// <summary>
    /// Header values come from the first contractor's stats. GetDailySessions guarantees that the
    /// grouped key fields match, but other fields such as names are taken from that first entry.
    /// </summary>
    public int? SessionId => contractorStats.First().SessionId;
    public string SessionTitle => contractorStats.First().SessionTitle;
    public DateTime WorkDate => contractorStats.First().WorkDate;
    public string DivisionCode => contractorStats.First().DivisionCode;
    public string DivisionName => contractorStats.First().DivisionName;
    public int LocationId => contractorStats.First().LocationId;
    public string LocationName => contractorStats.First().LocationName;
    public int ActivityId => contractorStats.First().ActivityId;
    public string ActivityName => contractorStats.First().ActivityName;
    /// <summary>
    /// Contractor fields are null because this view spans several contractors.
    /// </summary>
    public int? ContractorId => null; 
    public string ContractorName => null;

    public ISessionStatsUnit[] GetUnits()
    {
        var result = createUnits();
        return result;
    }

    public int WorkerCount => contractorStats.Sum(a => a.WorkerCount);

    public DateTimeOffset StartTime => contractorStats.Min(a => a.StartTime);
    /// <summary>
    /// LINQ's Max over nullable values skips nulls, so this is null only when every entry lacks a
    /// finish time.
    /// </summary>
    public DateTimeOffset? FinishTime => contractorStats.Max(a => a.FinishTime);
    public bool IsOngoing => contractorStats.Any(a => a.IsOngoing);

    /// <summary>
    /// Picks the table used by the most entries. On a tie, the table seen first wins because the
    /// descending sort is stable.
    /// </summary>
    public WorkSourceTable Table => contractorStats
        .GroupBy(a => a.Table)
        .OrderByDescending(a => a.Count())
        .First().Key;

    /// <summary>
    /// Built once and kept for the life of the instance, so changes to the underlying units after
    /// the first call are not picked up.
    /// </summary>
    private WorkSessionUnitVM[] createUnits()
    {
        if (unitStats == null)
        {
            var units = WorkSessionUnit.GroupByUnit(contractorStats.SelectMany(a => a.GetUnits())).ToArray();
            unitStats = units.Select(a => new WorkSessionUnitVM(a)).ToArray();
        }
        return unitStats;
    }

    public decimal? Cost => 0;
    /// <summary>
    /// True when every unit has a rate, including the case where there are no units.
    /// </summary>
    public bool Approved => UnitVMs.All(a => a.Rate.HasValue);
    /// <summary>
    /// For example, units costing 10 under "Punnet" and 30 under "Tray" give "Tray". With no units
    /// the result is null.
    /// </summary>
    public string PayableVariantName =>
        UnitVMs.GroupBy(u => u.PayableVariantName)
            .OrderByDescending(g => g.Sum(a => a.Cost))
            .Select(g => new { TargetName = g.Key, Qty = g.Sum(a => a.PayableQty) })
            .FirstOrDefault()?.TargetName;
    public string PayableVariantNamePlural => PunnetType.Pluralise(PayableVariantName);

    /// <summary>
    /// Only units of the chosen payable variant are summed; units of other variants add nothing.
    /// </summary>
    public decimal PayableQty
    {
        get
        {
            var targetName = PayableVariantName;
            return UnitVMs.Where(u => u.PayableVariantName == targetName).Sum(a => a.PayableQty);
        }
    }

    public string SessionDescription => SessionTitle is not null ? $"{SessionTitle} {ActivityName}" : ActivityName ?? "";
    public decimal? RubbishKgs
    {
        get
        {
            // Only entries that are PickSession contribute, and a total of zero is reported as
            // null.
            var value = ContractorSessions.Where(a => a is PickSession).Cast<PickSession>().Sum(p => p.RubbishKgs);
            return value == 0 ? null : value;
        }
    }
    
    public UnitRate[] GetRates() => 
        UnitVMs
            .OrderBy(a => a.UnitName)
            .Select(a => new UnitRate(a.UnitName, a.Rate, a.PayBy))
            .ToArray();

    /// <summary>
    /// Unlike GetRates, unrated units are dropped here, which makes Rate.Value safe to read.
    /// </summary>
    public UnitPayRate[] GetApprovedRates() =>
        UnitVMs
            .OrderBy(a => a.UnitName)
            .Where(a => a.Rate.HasValue)
            .Select(a => new UnitPayRate(a.UnitName, a.Rate.Value, a.PayBy))
            .ToArray();

    public (string UnitName, decimal Cost)[] GetRatios() => 
        UnitVMs
            .OrderBy(a => a.UnitName)
            .Select(a => (a.UnitName, a.Cost))
            .ToArray();

    /// <summary>
    /// Unit names joined in name order, for example "Apple-Pear".
    /// </summary>
    public string GetRatiosKey() => string.Join("-", UnitVMs.OrderBy(a => a.UnitName).Select(a => a.UnitName));

    public void RecalculateRatios()
    {
        var max = UnitVMs.Max(a => a.Rate);
    }

    public WorkSessionVars GetVars() => new(SessionId, SessionTitle, WorkDate, DivisionCode, LocationId, ActivityId, Table);

    public double GetLunch() => lunchHours;
    
    public void SetLunch(double lunchHours)
    {
        this.lunchHours = lunchHours;
    }

    /// <summary>
    /// The event is forwarded to each contractor's stats. Lunch hours are replaced only when the
    /// event carries a value.
    /// </summary>
    public void Apply(SessionTimeSetEvent msg)
    {
        foreach (var item in contractorStats)
        {
            item.Apply(msg);
        }

        lunchHours = msg.LunchTime ?? lunchHours;
    }

    /// <summary>
    /// Each group is non-empty, so the constructor check always passes. The grouping runs lazily
    /// when the result is enumerated.
    /// </summary>
    public static IEnumerable<WorkSessionVM> GetDailySessions(IEnumerable<ISessionStats> sessionStats) =>
        sessionStats
            .GroupBy(ss => (ss.WorkDate, ss.SessionId, ss.DivisionCode, ss.LocationId, ss.ActivityId))
            .Select(g => new WorkSessionVM(g.ToList()));

    /// <summary>
    /// Date and session are left out of the key, so one view covers every date in the input. Its
    /// WorkDate and SessionId then come from the first entry.
    /// </summary>
    public IEnumerable<WorkSessionVM> GetPeriodSessions(IEnumerable<ISessionStats> sessionStats) =>
        sessionStats
            .GroupBy(ss => (ss.DivisionCode, ss.LocationId, ss.ActivityId))
            .Select(g => new WorkSessionVM(g.ToList()));

    /// <summary>
    /// Returns "unit" for null or empty input. Otherwise it returns the lower-cased variant name of
    /// the group with the largest summed Cost. A null name falls back to "Unit", which also
    /// lower-cases to "unit".
    /// </summary>
    public static string GetMainVariantName(IEnumerable<WorkSessionVM> sessions) =>
        sessions is null || sessions.Count() == 0
            ? "unit"
            : (sessions.GroupBy(p => p.PayableVariantName)
                .OrderByDescending(g => g.Sum(a => a.Cost))
                .Select(g => new { g.Key })
                .FirstOrDefault()?.Key ?? "Unit").ToLower();
}
