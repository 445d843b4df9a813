/*
 * Holds one day's picking figures for a division and an optional location, stored with
 * protobuf-net. Only the constructor inputs are serialized. Every derived total, cost and rate is
 * marked ignored and is recomputed from the per-unit entries on each read. The season classes are
 * lists of days that sum those derived figures again and divide them into season averages. A
 * second pair of classes keeps the same shape for entries paid by tray or by kilogram.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace Yummy.Picking {
    [ProtoContract]
    public class DailyPickingStats {
        /// <summary>
        /// Parameterless constructor for protobuf-net when it rebuilds an instance; the private
        /// setters are then filled from the stream.
        /// </summary>
        private DailyPickingStats() {}

        public DailyPickingStats(DateTime workDate, string divisionCode, string divisionName, int? locationId, string locationName, PickingUnitStats[] unitStats, int season) {
            WorkDate = workDate;
            DivisionCode = divisionCode;
            DivisionName = divisionName;
            LocationId = locationId;
            LocationName = locationName;
            UnitStats = unitStats;
            Season = season;
        }

        /// <summary>
        /// Field numbers 1 to 7 fix the stored layout, so changing or reusing one stops data
        /// already written from reading back correctly.
        /// </summary>
        [ProtoMember(1)]
        public DateTime WorkDate { get; private set; }
        [ProtoMember(2)]
        public string DivisionCode { get; private set; }
        [ProtoMember(3)]
        public string DivisionName { get; private set; }
        [ProtoMember(4)]
        public int? LocationId { get; private set; }
        [ProtoMember(5)]
        public string LocationName { get; private set; }
        [ProtoMember(6)]
        public PickingUnitStats[] UnitStats { get; private set; }
        [ProtoMember(7)]
        public int Season { get; private set; }

        [ProtoIgnore]
        public decimal KgsPicked => UnitStats.Sum(a => a.KgsPicked);
        [ProtoIgnore]
        public decimal OutersPicked => UnitStats.Sum(a => a.OutersPicked);
        [ProtoIgnore]
        public decimal InnersPicked => UnitStats.Sum(a => a.InnersPicked);
        /// <summary>
        /// Rates are null rather than zero when nothing was picked, which avoids dividing by zero;
        /// for example, a cost of 150 over 300 kg gives 0.5.
        /// </summary>
        [ProtoIgnore]
        public decimal? KgRate => KgsPicked == 0 ? default(decimal?) : Cost / KgsPicked;
        [ProtoIgnore]
        public decimal? OuterRate => OutersPicked == 0 ? default(decimal?) : Cost / OutersPicked;
        [ProtoIgnore]
        public decimal? InnerRate => InnersPicked == 0 ? default(decimal?) : Cost / InnersPicked;
        /// <summary>
        /// Summing nullable decimals skips null entries, so a unit without a cost adds nothing, and
        /// the result is 0, not null, when no unit has one.
        /// </summary>
        [ProtoIgnore]
        public decimal? Cost => UnitStats.Sum(a => a.Cost);
        /// <summary>
        /// True for an empty UnitStats array, since All holds when there is nothing to test.
        /// </summary>
        [ProtoIgnore]
        public bool Approved => UnitStats.All(a => a.Rate != null);
        /// <summary>
        /// Groups units by outer container, orders the groups by total kilos and returns the top
        /// name, or null when there are no units. On equal weight the group met first wins, because
        /// the ordering is stable.
        /// </summary>
        [ProtoIgnore]
        public string HeaviestOuterName => UnitStats.GroupBy(u => u.OuterContainerName).OrderByDescending(g => g.Sum(a => a.KgsPicked)).Select(g => new { Name = g.Key, Weight = g.Sum(a => a.KgsPicked) }).FirstOrDefault()?.Name;
        [ProtoIgnore]
        public string HeaviestInnerName => UnitStats.GroupBy(u => u.InnerContainerName).OrderByDescending(g => g.Sum(a => a.KgsPicked)).Select(g => new { Name = g.Key, Weight = g.Sum(a => a.KgsPicked) }).FirstOrDefault()?.Name;

        /// <summary>
        /// Spreads the hours' pay over the kilos and subtracts the bonus: 8 hours at 25 over 400 kg
        /// gives 0.5, and a 0.1 bonus leaves 0.4. Zero kilos returns 0 instead of dividing.
        /// </summary>
        public static decimal CalculateDailyRateFromHours(double hoursPicking, int pickers, double kgsPicked, decimal piecemealRate, decimal pickingBonus) {
            if (kgsPicked == 0)
                return 0;

            return (decimal)hoursPicking * piecemealRate / (decimal)kgsPicked - pickingBonus;
        }
    }

    /// <summary>
    /// Season totals re-sum each day's derived values, so every read walks all days and all of
    /// their units.
    /// </summary>
    public class DailyPickingStatsSeason : List<DailyPickingStats> {
        public DailyPickingStatsSeason(IEnumerable<DailyPickingStats> dailyPickings) : base(dailyPickings) {}

        public decimal TotalKilos => this.Sum(a => a.KgsPicked);
        public decimal TotalOuters => this.Sum(a => a.OutersPicked);
        public decimal TotalInners => this.Sum(a => a.InnersPicked);
        public decimal TotalTonnes => TotalKilos / 1000M;
        public decimal? TotalCost => this.Sum(a => a.Cost);
        public decimal? AveragePayPerKg {
            get {
                var kgs = TotalKilos;
                return kgs == 0 ? default(decimal?) : TotalCost / kgs;
            }
        }
        /// <summary>
        /// The cast truncates toward zero: a cost of 1000 over 300 outers gives 3.33, which is
        /// returned as 3.
        /// </summary>
        public int? AveragePayPerOuter {
            get {
                var outers = TotalOuters;
                return outers == 0 ? default(int?) : (int)(TotalCost / outers);
            }
        }
    }

    /// <summary>
    /// ImplicitFields.AllPublic lets protobuf-net number the public members itself, so adding or
    /// renaming a public member can shift the stored layout.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class DailyPickingStatsOld {
        private DailyPickingStatsOld() {}

        public DailyPickingStatsOld(DateTime workDate, string divisionCode, string divisionName, int? locationId, string locationName, PickingUnitStatsOld[] unitStats, int season) {
            WorkDate = workDate;
            DivisionCode = divisionCode;
            DivisionName = divisionName;
            LocationId = locationId;
            LocationName = locationName;
            UnitStats = unitStats;
            Season = season;
        }

        public DateTime WorkDate { get; private set; }
        public string DivisionCode { get; private set; }
        public string DivisionName { get; private set; }
        public int? LocationId { get; private set; }
        public string LocationName { get; private set; }
        public PickingUnitStatsOld[] UnitStats { get; private set; }
        public int Season { get; private set; }

        [ProtoIgnore]
        public decimal KgsPicked => UnitStats.Sum(a => a.KgsPicked);
        [ProtoIgnore]
        public decimal TraysPicked => UnitStats.Sum(a => a.TraysPicked);
        [ProtoIgnore]
        public decimal? KgRate => KgsPicked == 0 ? default(decimal?) : Cost / KgsPicked;
        [ProtoIgnore]
        public decimal? TrayRate => TraysPicked == 0 ? default(decimal?) : Cost / TraysPicked;
        /// <summary>
        /// Each unit's rate is applied to its trays or its kilos, depending on its PayByTray flag.
        /// A unit with no rate gives a null product, which the sum skips.
        /// </summary>
        [ProtoIgnore]
        public decimal? Cost => UnitStats.Sum(a => (a.PayByTray ? a.TraysPicked : a.KgsPicked) * a.Rate);
        [ProtoIgnore]
        public bool Approved => UnitStats.All(a => a.Rate != null);

        public static decimal CalculateDailyRateFromHours(double hoursPicking, int pickers, double kgsPicked, decimal piecemealRate, decimal pickingBonus) {
            if (kgsPicked == 0)
                return 0;

            return (decimal)hoursPicking * piecemealRate / (decimal)kgsPicked - pickingBonus;
        }
    }

    public class DailyPickingStatsSeasonOld : List<DailyPickingStatsOld> {
        public DailyPickingStatsSeasonOld(IEnumerable<DailyPickingStatsOld> dailyPickings) : base(dailyPickings) {}

        public decimal TotalKilos => this.Sum(a => a.KgsPicked);
        public decimal TotalTrays => this.Sum(a => a.TraysPicked);
        public decimal TotalTonnes => TotalKilos / 1000M;
        public decimal? TotalCost => this.Sum(a => a.Cost);
        public decimal? AveragePayPerKg {
            get {
                var kgs = TotalKilos;
                return kgs == 0 ? default(decimal?) : TotalCost / kgs;
            }
        }
        /// <summary>
        /// Uses the same truncating division as the per-outer average, here over total trays.
        /// </summary>
        public int? AveragePayPerTray {
            get {
                var kgs = TotalTrays;
                return kgs == 0 ? default(int?) : (int)(TotalCost / kgs);
            }
        }
    }
}
