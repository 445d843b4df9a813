/*
 * Models the pay figures of work sessions. A WorkSession holds WorkSessionUnit rows, and each row
 * lists quantities per pay variant, one of which (PayBy) is paid at Rate. Costs add up from unit
 * to session, and from session to SessionStatsPeriod. GetVars copies the editable fields out, and
 * Apply updates the times and lunch from a SessionTimeSetEvent. WorkSessionUnit can switch its
 * payable variant while keeping its cost, and its static helpers merge units from several sessions
 * by summing variant quantities.
 */
using Newtonsoft.Json;
using Yummy.Types;

namespace Yummy.Performance
{
    public interface ISessionStatsUnit
    {
        int UnitId { get; }
        string UnitName { get; }
        PayVariantQuantity[] PayVariants { get; }
        int PayBy { get; }

        decimal? Rate { get; }
        decimal Cost { get; }
        decimal PayableQty { get; }
        string PayableVariantName { get; }
        /// <summary>
        /// These default members give the name of the variant with PayById 1 (outer) or 2 (inner),
        /// or null when there is none; WorkSessionUnit does not override them, so they are reached
        /// only through this interface.
        /// </summary>
        string OuterVariantName => PayVariants.FirstOrDefault(v => v.PayById == 1)?.Name;
        string InnerVariantName => PayVariants.FirstOrDefault(v => v.PayById == 2)?.Name;
    }

    public class PayVariantQuantity
    {
        public PayVariantQuantity(int payById, string name, decimal quantity)
        {
            PayById = payById;
            Name = name;
            Quantity = quantity;
        }
        public int PayById { get; private set; }
        public string Name { get; private set; }
        public decimal Quantity { get; private set; }
    }

    /// <summary>
    /// A mutable copy of a session's ids and editable fields, as built by WorkSession.GetVars.
    /// </summary>
    public class WorkSessionVars
    {
        public WorkSessionVars(int? sessionId, string sessionTitle, DateTime workDate, string divisionCode, int locationId, int activityId, WorkSourceTable table)
        {
            SessionId = sessionId;
            SessionTitle = sessionTitle;
            WorkDate = workDate;
            DivisionCode = divisionCode;
            LocationId = locationId;
            ActivityId = activityId;
            Table = table;
        }
        
        /// <summary>
        /// Null for saving new work, non-null for editing existing work
        /// </summary>
        public int? SessionId { get; set; }
        public string SessionTitle { get; set; }
        public DateTime WorkDate { get; set; }
        public string DivisionCode { get; set; }
        public int LocationId { get; set; }
        public int ActivityId { get; set; }
        public WorkSourceTable Table { get; set; }
    }

    public class SessionStatsPeriod : List<ISessionStats>
    {
        public SessionStatsPeriod()
        {
        }

        public SessionStatsPeriod(IEnumerable<ISessionStats> sessions) : base(sessions)
        {
        }

        /// <summary>
        /// An empty period totals 0 rather than null.
        /// </summary>
        public decimal? TotalCost => this.Sum(a => a.Cost);
    }

    public class WorkSession : ISessionStats
    {
        /// <summary>
        /// Lunch in hours; the constructor does not set it, so it stays 0 until SetLunch or Apply
        /// gives it a value.
        /// </summary>
        private double lunchHours;
        public WorkSession(int? sessionId, string sessionTitle, DateTime workDate, string divisionCode, string divisionName, int locationId, string locationName, int activityId, string activityName, int? contractorId, string contractorName, WorkSessionUnit[] unitStats, int workerCount, DateTimeOffset startTime, DateTimeOffset? finishTime, bool isOngoing, WorkSourceTable table)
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

        /// <summary>
        /// Null for new session, or sessionId in database
        /// </summary>
        public int? SessionId { get; private set; }
        public string SessionTitle { get; set; }
        public DateTime WorkDate { get; private set; }
        public string DivisionCode { get; private set; }
        public string DivisionName { get; private set; }
        public int LocationId { get; private set; }
        public string LocationName { get; private set; }
        public int ActivityId { get; private set; }
        public string ActivityName { get; private set; }
        /// <summary>
        /// Id of contractor that this session's payment was submitted to. Null if the session has not been submitted for payment yet.
        /// </summary>
        public int? ContractorId { get; private set; }
        public string ContractorName { get; private set; }
        /// <summary>
        /// Stats on payment types and quantities and rates as they exist in the database
        /// </summary>
        public WorkSessionUnit[] UnitStats { get; private set; }
        public ISessionStatsUnit[] GetUnits()
        {
            // Array covariance hands back the same WorkSessionUnit[] without copying; storing any
            // other ISessionStatsUnit type into the result throws ArrayTypeMismatchException.
            ISessionStatsUnit[] statsUnits = UnitStats;
            return statsUnits;
        }
        public int WorkerCount { get; private set; }
        /// <summary>
        /// Start time as a DateTimeOffset which facilitates subtraction
        /// </summary>
        public DateTimeOffset StartTime { get; private set; }
        /// <summary>
        /// Finish time as a DateTimeOffset which facilitates subtraction. Null if ongoing
        /// </summary>
        public DateTimeOffset? FinishTime { get; private set; }
        public bool IsOngoing { get; private set; }

        public WorkSourceTable Table { get; private set; }

        /// <summary>
        /// Derived from UnitStats and kept out of JSON; an unrated unit adds 0, so a partly rated
        /// session still has a cost.
        /// </summary>
        [JsonIgnore]
        public decimal? Cost => UnitStats.Sum(a => a.Cost);

        /// <summary>
        /// Also true when UnitStats is empty, since All holds for no elements.
        /// </summary>
        [JsonIgnore]
        public bool Approved => UnitStats.All(a => a.Rate != null);

        /// <summary>
        /// With a title, the title and activity name are joined by a space; otherwise the result is
        /// the activity name, or an empty string when that is null too.
        /// </summary>
        [JsonIgnore]
        public string SessionDescription => (SessionTitle != null ? SessionTitle + " " + ActivityName : ActivityName) ?? "";


        /// <summary>
        /// Gets the kind of values that can be used to change a work session
        /// </summary>
        public WorkSessionVars GetVars()
        {
            // Carries only the ids and editable fields; names, contractor, units, times and lunch
            // are left out.
            return new WorkSessionVars(SessionId, SessionTitle, WorkDate, DivisionCode, LocationId, ActivityId, Table);
        }
        
        public double GetLunch()
        {
            return lunchHours;
        }

        public void SetLunch(double lunchHours)
        {
            this.lunchHours = lunchHours;
        }

        /// <summary>
        /// Update start and finish time from an external event
        /// </summary>
        /// <param name="msg"></param>
        public void Apply(Yummy.Work.SessionTimeSetEvent msg)
        {
            // Each part changes only when the event carries it. New times keep the session's
            // current offset, and the finish takes the start's offset, which this method never
            // alters.
            if (msg.StartTime.HasValue)
            {
                StartTime = new DateTimeOffset(msg.StartTime.Value, StartTime.Offset);
            }
            if (msg.FinishTime.HasValue)
            {
                FinishTime = new DateTimeOffset(msg.FinishTime.Value, StartTime.Offset);
            }
            if (msg.LunchTime.HasValue)
            {
                lunchHours = msg.LunchTime.Value;
            }
        }
    }

    public class WorkSessionUnit : ISessionStatsUnit
    {
        public WorkSessionUnit(int unitId, string unitName, PayVariantQuantity[] payVariants, int payBy, decimal? rate)
        {
            UnitId = unitId;
            UnitName = unitName;
            // A null array is rejected here, while the private constructor keeps the empty
            // default.
            PayVariants = payVariants ?? throw new ArgumentNullException(nameof(payVariants));
            PayBy = payBy;
            Rate = rate;
        }

        private WorkSessionUnit() { }

        public PayVariantQuantity[] PayVariants { get; private set; } = new PayVariantQuantity[0];
        
        public int UnitId { get; private set; }
        public string UnitName { get; private set; }
        public int PayBy { get; private set; }
        public decimal? Rate { get; private set; }

        /// <summary>
        /// The quantity of the first variant whose PayById equals PayBy, or 0 when none matches.
        /// </summary>
        [JsonIgnore]
        public decimal PayableQty => PayVariants.FirstOrDefault(a => a.PayById == PayBy)?.Quantity ?? decimal.Zero;

        [JsonIgnore]
        public string PayableVariantName => PayVariants.FirstOrDefault(a => a.PayById == PayBy)?.Name;

        /// <summary>
        /// * binds tighter than ??, so this is (PayableQty * Rate) ?? 0, and an unrated unit costs
        /// 0; for example, 12.5 at 2.00 gives 25.00.
        /// </summary>
        [JsonIgnore]
        public decimal Cost => PayableQty * Rate ?? 0;

        public void TogglePayBy(int rounding)
        {
            // Moves to the next variant in array order and wraps from the last to the first. An
            // unmatched PayBy gives index -1, which picks the first variant, and with no variants
            // PayBy becomes 0. SetPayBy then recomputes the rate.
            int nextById = PayBy;
            int index = Array.FindIndex(PayVariants, a => a.PayById == PayBy);
            if (index >= PayVariants.Length - 1)
            {
                nextById = PayVariants.Length > 0 ? PayVariants[0].PayById : 0;
            }
            else
            {
                nextById = PayVariants[index + 1].PayById;
            }
            
            SetPayBy(nextById, rounding);
        }

        public void SetRate(decimal? rate)
        {
            Rate = rate;
        }

        public void SetPayBy(int payBy, int rounding)
        {
            // The cost must be taken before PayBy changes so that the new rate keeps it: 10 trays
            // at 3.00 cost 30, and switching to a variant of 120 gives 30/120 = 0.25. With no
            // rate, or a zero new quantity, the rate becomes null. Math.Round rounds halves to
            // even and throws for a rounding outside 0..28.
            decimal? cost = PayableQty * Rate;
            PayBy = payBy;
            decimal? newRate = PayableQty != decimal.Zero && cost != null ? Math.Round(cost.Value / PayableQty, rounding) : null;
            Rate = newRate;
        }

        public static IEnumerable<WorkSessionUnit> GroupByUnit(IEnumerable<ISessionStatsUnit> units)
        {
            // Same-named units merge under the lowest UnitId and the first unit's PayBy. The rate
            // is total cost over total payable quantity, unrounded, and each unit counts its own
            // PayBy quantity: 10 at 2.00 and 30 at 3.00 give 110/40 = 2.75. The rate is null if
            // any unit is unrated or the quantities sum to 0.
            return units
                .GroupBy(s => s.UnitName)
                .Select(g => new WorkSessionUnit(
                    g.Min(a => a.UnitId),
                    g.Key,
                    Group(g.SelectMany(a => a.PayVariants)).ToArray(),
                    g.First().PayBy,
                    g.Sum(a => a.PayableQty) == 0 || !g.All(a => a.Rate != null) ? null : g.Sum(a => a.Cost) / g.Sum(a => a.PayableQty)
                ));
        }

        public static IEnumerable<WorkSessionUnit> GroupByRate(IEnumerable<ISessionStatsUnit> units)
        {
            // Anonymous-type keys compare by value, so units merge only when id, name, PayBy and
            // rate all match, and unrated units group together. Like GroupByUnit, the result is
            // lazy and builds new units on each enumeration.
            return units
                .GroupBy(s => new { s.UnitId, s.UnitName, s.PayBy, s.Rate })
                .Select(g => new WorkSessionUnit(
                    g.Key.UnitId, 
                    g.Key.UnitName, 
                    Group(g.SelectMany(a => a.PayVariants)).ToArray(), 
                    g.Key.PayBy, 
                    g.Key.Rate
                ));
        }

        public static IEnumerable<PayVariantQuantity> Group(IEnumerable<PayVariantQuantity> variants)
        {
            // Sums quantities per PayById and Name pair, so one PayById under two names stays as
            // two entries.
            return variants
                .GroupBy(v => new { v.PayById, v.Name })
                .Select(g => new PayVariantQuantity(g.Key.PayById, g.Key.Name, g.Sum(a => a.Quantity)));
        }
    }
}
