/*
 * Computes a worker's daily performance from clocked time records and piece-work units, and gives
 * group statistics across many workers. The time figures build on each other. Hours clocked come
 * from the time records, lunch is subtracted to give hours worked, and that divides both quantity
 * and piece pay to give per-hour rates. Implementers supply the raw data: identity, work units,
 * times, hourly rate and events. The default members and the static helpers derive everything
 * else.
 */
using Yummy.Employees;
using Yummy.Work;

namespace Yummy.Performance
{
    public interface IPerfWorker
    {
        int EmployeeId { get; }
        string EmployeeName { get; }
        int ContractorId { get; }
        int? RecruiterId { get; }
        string EmployerName { get; }
        PerfWorkerUnit[] WorkUnits { get; }
        decimal PayableQty => WorkUnits.Sum(a => a.PayableQty);
        /// <summary>
        /// Returns 0 rather than dividing when no hours were worked.
        /// </summary>
        decimal UnitsPerHour => HoursWorked > 0 ? PayableQty / (decimal)HoursWorked : 0;
        /// <summary>
        /// Clamped at zero: 0.5 hours clocked with 1 hour of lunch gives 0, not -0.5.
        /// </summary>
        double HoursWorked => Math.Max(0, HoursClocked - (double)LunchTime);
        double HoursClocked => calculateHoursClocked();
        decimal LunchTime => Times.Sum(a => a.LunchTime);
        /// <summary>
        /// Unlike HasAnyTimeRecord, this also needs positive hours after lunch, so a record whose
        /// lunch covers its whole span is not valid.
        /// </summary>
        bool HasValidTimeRecord => Times.Count() > 0 && HoursWorked > 0;
        bool HasAnyTimeRecord => Times.Any();
        bool ClockedOn => Times.Any(a => a.ClockedOn);
        bool ClockedOff => Times.Any(a => a.ClockedOff);
        /// <summary>
        /// A worker who cannot do piece work is always hourly. Otherwise they are hourly if any
        /// single time record is not marked piecework.
        /// </summary>
        bool IsPaidHourly => CanPieceWork ? Times.Any(a => !a.IsPiecework) : true;

        decimal PayRateHourly { get; }
        decimal PayIfPieceRate => WorkUnits.Sum(a => a.Pay);
        decimal PayIfHourly => (decimal)HoursWorked * PayRateHourly;
        /// <summary>
        /// Null, not zero, when no hours were worked. GetPerfStatistics relies on this after
        /// filtering to positive hours.
        /// </summary>
        decimal? PieceValuePerHour => HoursWorked > 0 ? PayIfPieceRate / (decimal)HoursWorked : null;
        /// <summary>
        /// Piece pay as a multiple of hourly pay; above 1 means piece rate would pay more. A zero
        /// hourly rate gives null.
        /// </summary>
        decimal? ProductivityScore => UnitsPerHour > 0 && PayIfHourly != 0 ? PayIfPieceRate / PayIfHourly : null;
        int? NumWarnings { get; }
        int? Experience { get; }
        bool CanPieceWork { get; }
        bool IsActive { get;  }

        IEnumerable<WorkerTime> Times { get; }

        IEnumerable<IPerfEvent> GetEvents();
        decimal GetQty(int qtyVariant);
        void SetTimes(IEnumerable<WorkerTime> times);
        void Apply(TimesheetPieceworkFlagFlippedEvent msg);
        void Apply(Yummy.Work.SnappedOnEvent msg);
        void Apply(Yummy.Work.SnappedOffEvent msg);
        void Apply(Yummy.Work.LunchSetEvent msg);
        void Apply(EmployeeDeactivatedEvent msg);
        void Apply(EmployeeActivatedEvent msg);

        ISessionStats GetSession();
        void SetSession(ISessionStats sess);
        #region statics
        /// <summary>
        /// Overlapping records are measured as one span from the earliest start to the latest
        /// finish. Separate records are summed. For example, 8–12 and 11–15 give 7 hours, while
        /// 8–12 and 13–15 give 6. Records whose finish is not after their start add nothing when
        /// summed.
        /// </summary>
        protected double calculateHoursClocked()
        {
            var times /* for some reason times can be empty */ = this.Times;
            var events = this.GetEvents();

            if (!times.Any())
                return 0;

            if (hasOverlap(times))
            {
                var max = times.Max(a => a.FinishedAt);
                var min = times.Min(a => a.StartedAt);
                return (max - min).TotalHours;
            }
            else
            {
                return times.Where(a => a.StartedAt < a.FinishedAt)
                            .Sum(a => (a.FinishedAt - a.StartedAt).TotalHours);
            }
        }

        bool DoTimesOverlap() => hasOverlap(Times);

        /// <summary>
        /// Picks the start the same way calculateHoursClocked measures hours. It falls back to the
        /// earliest start of any record only when no record has a positive span.
        /// </summary>
        DateTime? GetStartTime()
        {
            if (!Times.Any())
                return null;

            if (DoTimesOverlap())
                return Times.Min(a => a.StartedAt);
            else if (Times.Where(a => a.StartedAt < a.FinishedAt).Any())
                return Times.Where(a => a.StartedAt < a.FinishedAt).Min(a => a.StartedAt);
            else
                return Times.Min(a => a.StartedAt);
        }

        DateTime? GetFinishTime()
        {
            if (!Times.Any())
                return null;

            if (DoTimesOverlap())
                return Times.Max(a => a.FinishedAt);
            else if (Times.Where(a => a.StartedAt < a.FinishedAt).Any())
                return Times.Where(a => a.StartedAt < a.FinishedAt).Max(a => a.FinishedAt);
            else
                return Times.Max(a => a.FinishedAt);
        }

        /// <summary>
        /// Sorting by start means only neighbours need comparing. For example, 8–12 and 11–15
        /// overlap because 12 is after 11. A record ending exactly when the next starts does not
        /// count.
        /// </summary>
        protected static bool hasOverlap(IEnumerable<WorkerTime> times)
        {
            if (times.Count() < 2)
                return false;

            var temps = times.OrderBy(t => t.StartedAt).ToArray();
            for (int i = 0; i < temps.Length - 1; i++)
            {
                if (temps[i].FinishedAt > temps[i + 1].StartedAt)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The population mean and standard deviation of piece value per hour, dividing by the
        /// count rather than count minus one. Values 20 and 30 give mean 25 and sd 5. Workers with
        /// no hours are excluded, so PieceValuePerHour.Value is never null here. The sum goes
        /// through double because Math.Sqrt has no decimal overload.
        /// </summary>
        public static (decimal mean, decimal sd) GetPerfStatistics(IEnumerable<IPerfWorker> perfs)
        {
            var p = perfs.Where(a => a.HoursWorked > 0);
            if (!p.Any())
                return (0.00M, 0.00M);

            var mean = p.Sum(a => a.PieceValuePerHour.GetValueOrDefault(0.00M)) / (decimal)p.Count();
            var sd = (decimal)Math.Sqrt((double)(p.Sum(a => (a.PieceValuePerHour.Value - mean)
                                                           * (a.PieceValuePerHour.Value - mean))
                                                 / (decimal)p.Count()));

            return (mean, sd);
        }

        /// <summary>
        /// Same population statistics as GetPerfStatistics, applied to hours worked. An empty or
        /// all-zero input gives (0, 0).
        /// </summary>
        public static (double mean, double sd) GetHoursWorkedStatistics(IEnumerable<IPerfWorker> perfs)
        {
            var p = perfs.Where(a => a.HoursWorked > 0);
            if (!p.Any())
                return (0d, 0d);

            var mean = p.Sum(a => a.HoursWorked) / p.Count();
            var sd = Math.Sqrt(p.Sum(a => (a.HoursWorked - mean)
                                        * (a.HoursWorked - mean))
                                        / p.Count());

            return (mean, sd);
        }

        #endregion
    }
}
