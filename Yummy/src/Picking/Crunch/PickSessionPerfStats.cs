/*
 * Builds a per-session summary of picking performance from per-worker performance and pay figures.
 * The builder flattens the workers' pick events into per-unit totals. It then writes each worker's
 * hours, kgs, rubbish, score and pay into parallel arrays that share the same worker index. The
 * computed properties are marked JsonIgnore, so only the stored data is serialized, and they are
 * recomputed from those arrays on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Contractors;
using Yummy.Performance;

namespace Yummy.Picking.Crunch
{
    /// <summary>
    /// Each position across EmployeeIds, EmployeeNames, HoursWorked, KgsPicked, RubbishKgs,
    /// PickerScores and Pay describes one worker. Cost sums Pay, and LINQ's Sum skips the nulls, so
    /// zero-pay workers add nothing to it.
    /// </summary>
    public record PickSessionPerfStats(
        string OrgCode,
        int SessionId,
        string SessionTitle,
        DateTime WorkDate,
        string DivisionCode,
        string DivisionName,
        string LocationName,
        string ActivityName,
        PickUnitRecord[] Units,
        DateTimeOffset ModifiedAt,
        int[] EmployeeIds,
        string[] EmployeeNames,
        decimal[] HoursWorked,
        decimal[] KgsPicked,
        decimal[] RubbishKgs,
        decimal[] PickerScores,
        decimal?[] Pay
    )
    {
        /// <summary>Number of workers on the session.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public int WorkerCount => EmployeeIds.Length;

        /// <summary>Average kg/hr across all workers (hour-weighted).</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public decimal AvgKgsPerHour => HoursWorked.Sum() == 0 ? 0m : KgsPicked.Sum() / HoursWorked.Sum();

        /// <summary>Kgs picked excluding rubbish.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public decimal TotalGoodKgs => KgsPicked.Sum() - RubbishKgs.Sum();

        /// <summary>Total kgs identified as rubbish.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public decimal TotalRubbish => RubbishKgs.Sum();

        /// <summary>Rubbish as a proportion of total picked (0–1).</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public decimal RubbishRatio => KgsPicked.Sum() == 0 ? 0m : RubbishKgs.Sum() / KgsPicked.Sum();

        /// <summary>Total pay cost for the session.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public decimal? Cost => Pay.Sum();

        /// <summary>
        /// Build from perf-derived pickers plus the session's unit breakdown.
        /// </summary>
        public static PickSessionPerfStats Create(
            string orgCode,
            PickSession session,
            IEnumerable<PerfWorkerPay> perfPickerPays,
            IEnumerable<Contractor> contractors,
            DateTimeOffset readTime)
        {
            // This projection is lazy, so every later query re-runs the cast over perfPickerPays.
            // Each array is therefore built in the same order as the pay list, which keeps the
            // arrays aligned with Pay.
            var perfPickers = perfPickerPays.Select(a => a.Perf as PerfPicker);

            // GroupBy keeps groups in order of first appearance, so units come out ordered by
            // their earliest event. Container names are looked up by UnitName alone, take the
            // first match in session.UnitStats, and are null when nothing matches.
            var units = perfPickers
                .SelectMany(p => p.Events)
                .OrderBy(a => a.RecordedAt)
                .ToList()
                .GroupBy(pe => new { pe.UnitName, pe.UnitDetail })
                .Select(g => new PickUnitRecord(
                    g.Key.UnitName,
                    g.Key.UnitDetail,
                    g.Sum(a => a.KgsPicked),
                    g.Sum(a => a.IsRubbish ? a.KgsPicked : 0m),
                    g.Sum(a => a.OuterCount),
                    g.Sum(a => a.InnerCount),
                    session.UnitStats
                        .FirstOrDefault(a => a.UnitName == g.Key.UnitName)
                        ?.OuterContainerName,
                    session.UnitStats
                        .FirstOrDefault(a => a.UnitName == g.Key.UnitName)
                        ?.InnerContainerName
            ))
            .ToArray();

            // Only workers with positive hours feed the average. For example, A with 10 kg in 2 h,
            // B with 30 kg in 3 h and C with 5 kg in 0 h give 40 / 5 = 8. AvgKgsPerHour would give
            // 45 / 5 = 9 instead.
            var hoursWorked = perfPickers.Where(a => a.HoursWorked > 0);
            var totalHours = hoursWorked.Sum(p => (decimal)p.HoursWorked);
            var totalKgs = hoursWorked.Sum(p => p.Kgs);
            var avgKgsPerHour = totalHours > 0m ? totalKgs / totalHours : 0m;

            // SessionId must be set, or .Value throws. A picker's score is their KgsPerHour
            // divided by the average; against an average of 8, a value of 12 scores 1.5. Null
            // rubbish becomes 0, and zero pay is stored as null.
            return new PickSessionPerfStats(
                orgCode,
                session.SessionId!.Value,
                session.SessionTitle,
                session.WorkDate,
                session.DivisionCode,
                session.DivisionName,
                session.LocationName,
                session.ActivityName,
                units,
                readTime,
                perfPickers.Select(p => p.EmployeeId).ToArray(),
                perfPickers.Select(p => p.EmployeeName).ToArray(),
                perfPickers.Select(p => (decimal)p.HoursWorked).ToArray(),
                perfPickers.Select(p => p.Kgs).ToArray(),
                perfPickers.Select(p => p.RubbishKgs ?? 0m).ToArray(),
                perfPickers.Select(p => avgKgsPerHour == 0 ? 0 : p.KgsPerHour / avgKgsPerHour).ToArray(),
                perfPickerPays.Select(p => p.Pay == 0 ? null : (decimal?)p.Pay).ToArray()
            );
        }
    }
}
