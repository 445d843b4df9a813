/*
 * Holds flat per-unit daily picking rows and pay-rate records, and converts between flat rows and
 * grouped per-day statistics. ToStats groups rows by work date, division and location into
 * DailyPickingStats, each holding that group's PickingUnitStats sorted by kilograms descending.
 * FromStats flattens such statistics back into one row per unit. The Old classes follow the same
 * pattern, using a tray count and a boolean pay-by-tray flag in place of outer and inner counts
 * and an integer pay basis. DailyPickRate and DailyPickRateOld choose a pay basis by majority vote
 * over past records, widening the match from location to division to unit to all records whenever
 * the narrower match finds nothing.
 */
using System.Runtime.CompilerServices;

namespace Yummy.Picking
{
    /// <summary>
    /// One flat row per work date, division, location and unit, with kilograms, outer and inner
    /// counts, container names, rate and pay basis; the constructor sets every value and nothing
    /// changes it afterwards.
    /// </summary>
    public class DailyPickingDto
    {
        public DailyPickingDto(DateTime workDate, int season, string divisionCode, string divisionName, int? locationId, string locationName, decimal kgsPicked, decimal outersPicked, decimal innersPicked, int unitId, string unitName, string outerContainerName, string innerContainerName, decimal? rate, int? payBy)
        {
            WorkDate = workDate;
            Season = season;
            DivisionCode = divisionCode;
            DivisionName = divisionName;
            LocationId = locationId;
            LocationName = locationName;
            KgsPicked = kgsPicked; 
            OutersPicked = outersPicked;
            InnersPicked = innersPicked;
            UnitId = unitId;
            UnitName = unitName;
            OuterContainerName = outerContainerName;
            InnerContainerName = innerContainerName;
            Rate = rate;
            PayBy = payBy;
        }

        public DateTime WorkDate { get; private set; }
        public int Season { get; private set; }
        public string DivisionCode { get; private set; }
        public string DivisionName { get; private set; }
        /// <summary>
        /// Null is a valid location, and ToStats puts all null-location rows that share a date and
        /// division into one group.
        /// </summary>
        public int? LocationId { get; private set; }
        public string LocationName { get; private set; }
        public decimal KgsPicked { get; private set; }
        public decimal OutersPicked { get; private set; }
        public decimal InnersPicked { get; private set; }
        public int UnitId { get; private set; }
        public string UnitName { get; private set; }
        public string OuterContainerName { get; private set; }
        public string InnerContainerName { get; private set; }
        /// <summary>
        /// Passed through to PickingUnitStats unchanged, null included.
        /// </summary>
        public decimal? Rate { get; private set; }
        /// <summary>
        /// ToStats replaces null with 0, the value of DailyPickRate.PayByKg, so a null does not
        /// survive a ToStats then FromStats round trip.
        /// </summary>
        public int? PayBy { get; private set; }

        /// <summary>
        /// Groups rows on a key of WorkDate, DivisionCode and LocationId, compared by value through
        /// the anonymous type, and builds one DailyPickingStats per group in order of each key's
        /// first appearance. DivisionName, LocationName and Season come from the group's first row,
        /// so differing values in later rows are dropped. Each row becomes one PickingUnitStats,
        /// sorted by KgsPicked descending: rows of 12, 40 and 25 kg for one day and location give a
        /// single entry with units ordered 40, 25, 12. Empty input yields an empty array.
        /// </summary>
        public static DailyPickingStats[] ToStats(IEnumerable<DailyPickingDto> dtos)
        {
            return [
                .. dtos.GroupBy(a => 
                    new { a.WorkDate, a.DivisionCode, a.LocationId }
                )
                .Select(g => 
                    new DailyPickingStats(g.Key.WorkDate, 
                    g.Key.DivisionCode, 
                    g.First().DivisionName, 
                    g.Key.LocationId, 
                    g.First().LocationName, 
                    [.. g.Select(b => 
                            new PickingUnitStats(
                                b.UnitId, 
                                b.UnitName, 
                                b.KgsPicked, 
                                b.OutersPicked, 
                                b.InnersPicked, 
                                b.PayBy ?? 0, 
                                b.Rate, 
                                b.OuterContainerName, 
                                b.InnerContainerName
                                )
                            )
                        .OrderByDescending(c => c.KgsPicked)
                   ], 
                   g.First().Season)
                ),
            ];
        }
        /// <summary>
        /// Reverses ToStats by emitting one row per unit stat, with date, season, division and
        /// location copied from the parent stats entry.
        /// </summary>
        public static DailyPickingDto[] FromStats(IEnumerable<DailyPickingStats> stats)
        {
            var dtos = new List<DailyPickingDto>();
            foreach(var s in stats)
            {
                // Output order follows the stats and their unit lists, so rows produced from
                // ToStats output come out grouped and kilogram-sorted, and a stats entry with no
                // units contributes no rows.
                foreach(var unitStat in s.UnitStats)
                {
                    var dto =new DailyPickingDto(s.WorkDate, 
                        s.Season, 
                        s.DivisionCode, 
                        s.DivisionName, 
                        s.LocationId, 
                        s.LocationName, 
                        unitStat.KgsPicked, 
                        unitStat.OutersPicked, 
                        unitStat.InnersPicked,
                        unitStat.UnitId, 
                        unitStat.UnitName, 
                        unitStat.OuterContainerName, 
                        unitStat.InnerContainerName, 
                        unitStat.Rate, 
                        unitStat.PayBy);   
                    dtos.Add(dto);
                }
            }
            return dtos.ToArray();
        }
    }   
    /// <summary>
    /// Earlier row shape, with a single tray count and a nullable pay-by-tray flag instead of outer
    /// and inner counts, container names and an integer pay basis.
    /// </summary>
    public class DailyPickingDtoOld
    {
        public DailyPickingDtoOld(DateTime workDate, string divisionCode, string divisionName, int? locationId, string locationName, decimal kgsPicked, decimal traysPicked, int unitId, string unitName, decimal? rate, bool? payByTray, int season)
        {
            WorkDate = workDate;
            DivisionCode = divisionCode;
            DivisionName = divisionName;
            LocationId = locationId;
            LocationName = locationName;
            KgsPicked = kgsPicked;
            TraysPicked = traysPicked;
            UnitId = unitId;
            UnitName = unitName;
            Rate = rate;
            PayByTray = payByTray;
            Season = season;
        }

        public DateTime WorkDate { get; private set; }
        public string DivisionCode { get; private set; }
        public string DivisionName { get; private set; }
        public int? LocationId { get; private set; }
        public string LocationName { get; private set; }
        public decimal KgsPicked { get; private set; }
        public decimal TraysPicked { get; private set; }
        public int UnitId { get; private set; }
        public string UnitName { get; private set; }
        public decimal? Rate { get; private set; }
        public bool? PayByTray { get; private set; }
        public int Season { get; private set; }

        /// <summary>
        /// Same grouping, first-row naming, Season choice and kilogram ordering as
        /// DailyPickingDto.ToStats; a null PayByTray becomes false.
        /// </summary>
        public static DailyPickingStatsOld[] ToStats(IEnumerable<DailyPickingDtoOld> dtos)
        {
            return [
                .. dtos.GroupBy(a => 
                    new { a.WorkDate, a.DivisionCode, a.LocationId }
                )
                .Select(g => 
                    new DailyPickingStatsOld(g.Key.WorkDate, 
                    g.Key.DivisionCode, 
                    g.First().DivisionName, 
                    g.Key.LocationId, 
                    g.First().LocationName, 
                    [.. g.Select(b => 
                            new PickingUnitStatsOld(b.UnitId, b.UnitName, b.KgsPicked, b.TraysPicked, b.PayByTray ?? false, b.Rate)
                            )
                        .OrderByDescending(c => c.KgsPicked)
                   ], 
                   g.First().Season)
                ),
            ];
        }
        /// <summary>
        /// Flattens each stats entry into one row per unit stat, as DailyPickingDto.FromStats does.
        /// </summary>
        public static DailyPickingDtoOld[] FromStats(IEnumerable<DailyPickingStatsOld> stats)
        {
            var dtos = new List<DailyPickingDtoOld>();
            foreach(var s in stats)
            {
                foreach(var unitStat in s.UnitStats)
                {
                    var dto =new DailyPickingDtoOld(s.WorkDate, 
                        s.DivisionCode, 
                        s.DivisionName, 
                        s.LocationId, 
                        s.LocationName, 
                        unitStat.KgsPicked, 
                        unitStat.TraysPicked,
                        unitStat.UnitId, 
                        unitStat.UnitName,
                        unitStat.Rate, 
                        unitStat.PayByTray, 
                        s.Season);   
                    dtos.Add(dto);
                }
            }
            return dtos.ToArray();
        }
    }

    /// <summary>
    /// A pay rate for one work date, division, location and unit, plus static helpers that choose a
    /// pay basis code by voting over past records.
    /// </summary>
    public class DailyPickRate
    {
        /// <summary>
        /// Pay basis codes. The voting helpers below count only 0, 1 and 2, so they ignore records
        /// coded PayByHour or any other value.
        /// </summary>
        public const int PayByHour = -1;
        public const int PayByKg = 0;
        public const int PayByOuter = 1;
        public const int PayByInner = 2;

        public DailyPickRate(DateTime workDate, string divisionCode, int locationId, int unitId, string unitName, decimal? lunchTimeOverride, decimal rate, string approvedBy, DateTimeOffset? approvedAt, string notes, int payBy)
        {
            WorkDate = workDate;
            DivisionCode = divisionCode;
            LocationId = locationId;
            UnitId = unitId;
            UnitName = unitName;
            LunchTimeOverride = lunchTimeOverride;
            Rate = rate;
            ApprovedBy = approvedBy;
            ApprovedAt = approvedAt;
            Notes = notes;
            PayBy = payBy;
        }

        public DateTime WorkDate { get; private set; }
        public string DivisionCode { get; private set; }
        public int LocationId { get; private set; }
        public int UnitId { get; private set; }
        public string UnitName { get; private set; }
        public decimal? LunchTimeOverride { get; private set; }
        public decimal Rate { get; private set; }
        public string ApprovedBy { get; private set; }
        public DateTimeOffset? ApprovedAt { get; private set; }
        public string Notes { get; private set; }
        public int PayBy { get; private set; } = 0;

        /// <summary>
        /// Votes over every record. It returns 0 only when 0-records outnumber the 1- and 2-records
        /// together; otherwise it returns 2 when 2-records outnumber 1-records, and 1 in all other
        /// cases. Counts of 3, 1, 1 give 0 because 3 &gt; 2. Counts of 2, 1, 2 give 2, because 2 is
        /// not above 3 but 2 &gt; 1. A 1-2 tie gives 1, and so does an empty sequence. Each Count
        /// call enumerates paybys again.
        /// </summary>
        public static int IsPayByTray(IEnumerable<(int PayBy, string DivisionCode, int LocationId, string UnitName)> paybys)
        { 
            var dayTrue = paybys.Count(a => a.PayBy == 0);
            var dayFalse = paybys.Count(a => a.PayBy == 1);
            var dayKgs = paybys.Count(a => a.PayBy == 2);
            if(dayTrue > dayFalse + dayKgs) return 0;
            if(dayKgs > dayFalse) return 2;
            return 1;
        }
        /// <summary>
        /// Votes over records whose UnitName matches exactly, using ordinal case-sensitive string
        /// equality, with the same thresholds as the all-record vote.
        /// </summary>
        public static int IsPayByTray(string unitName, IEnumerable<(int PayBy, string DivisionCode, int LocationId, string UnitName)> paybys)
        {
            var unitDayTrue = paybys.Where(a => a.UnitName == unitName).Count(a => a.PayBy == 0);
            var unitDayFalse = paybys.Where(a => a.UnitName == unitName).Count(a => a.PayBy == 1);
            var unitDayKgs = paybys.Where(a => a.UnitName == unitName).Count(a => a.PayBy == 2);
            // Only codes 0, 1 and 2 count, so a unit with nothing but hourly records still counts
            // as absent and falls back to the vote over all records.
            var noUnit = unitDayTrue + unitDayFalse + unitDayKgs == 0;
            if(noUnit)return IsPayByTray(paybys);
            if(unitDayTrue > unitDayFalse + unitDayKgs) return 0;
            if(unitDayKgs > unitDayFalse) return 2;
            return 1;
        }
        /// <summary>
        /// Votes over records matching both unit name and division, and falls back to the unit-only
        /// vote when none qualifies.
        /// </summary>
        public static int IsPayByTray(string unitName, string divisionCode, IEnumerable<(int PayBy, string DivisionCode, int LocationId, string UnitName)> paybys)
        {
            var unitDayTrue = paybys.Where(a => a.UnitName == unitName && a.DivisionCode == divisionCode).Count(a => a.PayBy == 0);
            var unitDayFalse = paybys.Where(a => a.UnitName == unitName && a.DivisionCode == divisionCode).Count(a => a.PayBy == 1);
            var unitDayKgs = paybys.Where(a => a.UnitName == unitName && a.DivisionCode == divisionCode).Count(a => a.PayBy == 2);
            var noUnit = unitDayTrue + unitDayFalse + unitDayKgs == 0;
            if(noUnit)return IsPayByTray(unitName, paybys);
            if(unitDayTrue > unitDayFalse + unitDayKgs) return 0;
            if(unitDayKgs > unitDayFalse) return 2;
            return 1;
        }
        /// <summary>
        /// Entry point of the fallback chain. It votes over records matching unit, division and
        /// location; when none qualifies it tries unit and division, then unit alone, then all
        /// records. For example, a unit new at this location, with two code-1 records and one
        /// code-0 record elsewhere in the same division, gets 1 from the division-level vote.
        /// </summary>
        public static int IsPayBy(string unitName, string divisionCode, int locationId, IEnumerable<(int PayBy, string DivisionCode, int LocationId, string UnitName)> paybys)
        {
            var unitDayTrue = paybys.Where(a => a.UnitName == unitName && a.DivisionCode == divisionCode && a.LocationId == locationId).Count(a => a.PayBy == 0);
            var unitDayFalse = paybys.Where(a => a.UnitName == unitName && a.DivisionCode == divisionCode && a.LocationId == locationId).Count(a => a.PayBy == 1);
            var unitDayKgs = paybys.Where(a => a.UnitName == unitName && a.DivisionCode == divisionCode && a.LocationId == locationId).Count(a => a.PayBy == 2);
            var noUnit = unitDayTrue + unitDayFalse + unitDayKgs == 0;
            if(noUnit)return IsPayByTray(unitName, divisionCode, paybys);
            if(unitDayTrue > unitDayFalse + unitDayKgs) return 0;
            if(unitDayKgs > unitDayFalse) return 2;
            return 1;
        }
    }

    /// <summary>
    /// Boolean counterpart of DailyPickRate, where PayByTray replaces the integer pay basis.
    /// </summary>
    public class DailyPickRateOld
    {
        public DailyPickRateOld(DateTime workDate, string divisionCode, int locationId, int unitId, string unitName, decimal? lunchTimeOverride, decimal rate, string approvedBy, DateTimeOffset? approvedAt, string notes, bool payByTray)
        {
            WorkDate = workDate;
            DivisionCode = divisionCode;
            LocationId = locationId;
            UnitId = unitId;
            UnitName = unitName;
            LunchTimeOverride = lunchTimeOverride;
            Rate = rate;
            ApprovedBy = approvedBy;
            ApprovedAt = approvedAt;
            Notes = notes;
            PayByTray = payByTray;
        }

        public DateTime WorkDate { get; private set; }
        public string DivisionCode { get; private set; }
        public int LocationId { get; private set; }
        public int UnitId { get; private set; }
        public string UnitName { get; private set; }
        public decimal? LunchTimeOverride { get; private set; }
        public decimal Rate { get; private set; }
        public string ApprovedBy { get; private set; }
        public DateTimeOffset? ApprovedAt { get; private set; }
        public string Notes { get; private set; }
        public bool PayByTray { get; private set; } = false;

        /// <summary>
        /// True only when tray records strictly outnumber the others; a tie or an empty sequence
        /// gives false, so 2 tray records out of 4 yield false.
        /// </summary>
        public static bool IsPayByTray(IEnumerable<(bool PayByTray, string DivisionCode, int LocationId, string UnitName)> paybys)
        { 
            var dayTrue = paybys.Count(a => a.PayByTray);
            var dayFalse = paybys.Count(a => !a.PayByTray);
            return dayTrue > dayFalse;
        }
        /// <summary>
        /// Unit-level vote that falls back to the all-record vote when the unit has no records.
        /// Unlike the integer version, every matching record counts here.
        /// </summary>
        public static bool IsPayByTray(string unitName, IEnumerable<(bool PayByTray, string DivisionCode, int LocationId, string UnitName)> paybys)
        {
            var unitDayTrue = paybys.Where(a => a.UnitName == unitName).Count(a => a.PayByTray);
            var unitDayFalse = paybys.Where(a => a.UnitName == unitName).Count(a => !a.PayByTray);
            if(unitDayTrue == 0 && unitDayFalse == 0) return IsPayByTray(paybys);
            return unitDayTrue > unitDayFalse;
        }
        /// <summary>
        /// Unit-and-division vote that falls back to the unit-only vote.
        /// </summary>
        public static bool IsPayByTray(string unitName, string divisionCode, IEnumerable<(bool PayByTray, string DivisionCode, int LocationId, string UnitName)> paybys)
        {
            var unitDayTrue = paybys.Where(a => a.UnitName == unitName && a.DivisionCode == divisionCode).Count(a => a.PayByTray);
            var unitDayFalse = paybys.Where(a => a.UnitName == unitName && a.DivisionCode == divisionCode).Count(a => !a.PayByTray);
            if(unitDayTrue == 0 && unitDayFalse == 0) return IsPayByTray(unitName, paybys);
            return unitDayTrue > unitDayFalse;
        }
        /// <summary>
        /// Most specific overload, matching unit, division and location; each empty level falls
        /// back one step, ending at the vote over all records.
        /// </summary>
        public static bool IsPayByTray(string unitName, string divisionCode, int locationId, IEnumerable<(bool PayByTray, string DivisionCode, int LocationId, string UnitName)> paybys)
        {
            var unitDayTrue = paybys.Where(a => a.UnitName == unitName && a.DivisionCode == divisionCode && a.LocationId == locationId).Count(a => a.PayByTray);
            var unitDayFalse = paybys.Where(a => a.UnitName == unitName && a.DivisionCode == divisionCode && a.LocationId == locationId).Count(a => !a.PayByTray);
            if(unitDayTrue == 0 && unitDayFalse == 0) return IsPayByTray(unitName, divisionCode, paybys);
            return unitDayTrue > unitDayFalse;
        }
    }
}
