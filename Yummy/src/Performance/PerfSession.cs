/*
 * Pairs a session's stats with the worker pay records that match it, and derives worker count,
 * hours, cost and unit cost from them. Each property recomputes from PerfWorkers or the session's
 * units on every read.
 */
using System.Text.Json.Serialization;

namespace Yummy.Performance;


public record PerfSession(ISessionStats Session, IEnumerable<PerfWorkerPay> PerfWorkers)
{
    public string DivisionCode => Session.DivisionCode;
    public string DivisionName => Session.DivisionName;
    public string LocationName => Session.LocationName;
    public string ActivityName => Session.ActivityName;
    /// <summary>
    /// Counts distinct EmployeeIds, so a worker with several records counts once.
    /// </summary>
    public int WorkerCount => PerfWorkers.Select(a => a.Perf.EmployeeId).Distinct().Count();
    public decimal SumOfWorkerHours => (decimal)PerfWorkers.Sum(w => w.Perf.HoursWorked);
    /// <summary>
    /// An empty PerfWorkers makes this average throw, while the sums give zero.
    /// </summary>
    public decimal ShiftHours => (decimal)PerfWorkers.Average(w => w.Perf.HoursWorked);
    public decimal TotalCost => PerfWorkers.Sum(w => w.Pay);
    public decimal TotalUnits => Session.GetUnits().Sum(a => a.PayableQty);
    /// <summary>
    /// Gives 0 instead of dividing by zero; for example, a cost of 120 over 40 units gives 3.
    /// </summary>
    public decimal UnitCost => TotalUnits != 0m ? TotalCost / TotalUnits : 0m;
    public bool IsHourly => PerfWorkers.All(p => p.Perf.IsPaidHourly);
        
    public static IEnumerable<PerfSession> Create(IEnumerable<ISessionStats> sessions, IEnumerable<PerfWorkerPay> perfWorkers)
    {
        var pSessions = new List<PerfSession>();
        foreach (var s in sessions)
        {
            // Matches only on division, location and activity, so one worker record can land in
            // several sessions.
            var workerPays = perfWorkers.Where(a => a.Perf.GetSession().DivisionCode == s.DivisionCode &&
                                                    a.Perf.GetSession().LocationId == s.LocationId &&
                                                    a.Perf.GetSession().ActivityId == s.ActivityId)
                .ToList();
            pSessions.Add(new PerfSession(s, workerPays));
        }

        return pSessions;
    }
}
