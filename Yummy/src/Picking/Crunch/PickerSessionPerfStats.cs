/*
 * Builds one performance row per picker in a single pick session. Pick events are grouped by
 * employee into per-picker kilograms-per-hour rates, and session-wide min, max, mean and spread
 * are computed from those rates. Each qualifying picker gets a score against the session mean and
 * a rank. Employee and contractor lookups supply ids and names, and readTime stamps every row.
 */
using Yummy.Central;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.Performance;

namespace Yummy.Picking.Crunch;

public record PickerSessionPerfStats(
    long WorkerId,
    int EmployeeId,
    string EmployeeName,
    string OrgCode,
    string OrgName,
    int EmployerId,
    string EmployerName,
    int SessionId,
    string SessionName,
    DateTime WorkDate,
    string DivisionCode,
    string DivisionName,
    string LocationName,
    string ActivityName,
    DateTimeOffset ModifiedAt,
    decimal HoursWorked,
    decimal KgsPicked,
    decimal RubbishKgs,
    decimal Score,
    decimal MinKgsPerHour,
    decimal MaxKgsPerHour,
    decimal AvgKgsPerHour,
    decimal SdKgsPerHour,
    int WorkerCount,
    int Rank,
    decimal? Cost)
{
    public static IEnumerable<PickerSessionPerfStats> CreateGoodWorkers(Organisation org, PickSession session,
        IEnumerable<PerfWorkerPay> pickers, IEnumerable<PickEventPerformance> pickEvents,
        IEnumerable<EmployeeSummary> employees, IEnumerable<Contractor> contractors, DateTimeOffset readTime)
    {
        // Sorting by employee id first means tied rates keep ascending id order, because the later
        // descending sort is stable. A picker with zero hours gets a rate of 0. Each First lookup
        // throws if an employee id has no summary.
        var gpickers = pickEvents.GroupBy(p => p.EmployeeId).OrderBy(g => g.Key).Select(g =>
                new
                {
                    EmployeeId = g.Key,
                    EmployeeName = employees.First(e => e.EmployeeId == g.Key).DisplayName,
                    ContractorId = employees.First(e => e.EmployeeId == g.Key).ContractorId,
                    KgsPicked = g.Sum(a => a.KgsPicked),
                    HoursWorked = g.Sum(a => a.HoursWorked),
                    KgsPerHour = g.Sum(a => a.HoursWorked) == 0 ? 0 : g.Sum(a => a.KgsPicked) / g.Sum(a => a.HoursWorked),
                    Cost = g.Sum(a => a.Cost),
                    PickerEvents = g.OrderBy(a => a.RecordedAt).ToList()
                }).OrderByDescending(a => a.KgsPerHour).ToList();

        var kgsPicked = pickEvents.Sum(p => p.KgsPicked);
        var hoursWorked = pickEvents.Sum(p => p.HoursWorked);
        // This is a weighted mean of total kilograms over total hours, not the average of the
        // rates. For example, 100 kg in 2 h and 60 kg in 3 h give 160 / 5 = 32, while the rates
        // are 50 and 20.
        var avgKgsPerHour = hoursWorked > 0 ? kgsPicked / hoursWorked : 0;
        var kgsPerHourArr = gpickers.Select(p => p.KgsPerHour).ToArray();
        // With no pick events the array is empty and there are no pickers to report.
        if (kgsPerHourArr.Length == 0) return new List<PickerSessionPerfStats>();
        var minKgsPerHour = kgsPerHourArr.Min();
        var maxKgsPerHour = kgsPerHourArr.Max();
        var avg = avgKgsPerHour;
        // Population standard deviation of the rates around the weighted mean, worked in double.
        // For rates 50 and 20 around 32, the squares 324 and 144 average 234, giving about 15.3.
        var sdKgsPerHour = (decimal)Math.Sqrt(kgsPerHourArr.Average(v => Math.Pow((double)v - (double)avg, 2)));

        // Pickers without a worker id or employer are dropped here, but they still count in the
        // statistics and ranks above, so ranks can skip numbers. The score for the faster picker
        // is 50 / 32 = 1.5625.
        return gpickers.Where(a => employees.First(e => e.EmployeeId == a.EmployeeId).WorkerId != null).Where(p => contractors.First(c => c.Id == p.ContractorId).EmployerId != null)
            .Select(p => new PickerSessionPerfStats(
                employees.First(e => e.EmployeeId == p.EmployeeId).WorkerId!.Value,
                p.EmployeeId,
                p.EmployeeName,
                org.Code,
                org.Name,
                contractors.First(c => c.Id == p.ContractorId).EmployerId!.Value,
                contractors.First(c => c.Id == p.ContractorId).ContractorName,
                session.SessionId!.Value,
                session.SessionTitle,
                session.WorkDate,
                session.DivisionCode,
                session.DivisionName,
                session.LocationName,
                session.ActivityName,
                readTime,
                p.HoursWorked,
                p.KgsPicked,
                p.PickerEvents.Sum(e => e.RubbishKgs),
                avgKgsPerHour == 0 ? 0 : p.KgsPerHour / avgKgsPerHour,
                minKgsPerHour, maxKgsPerHour, avgKgsPerHour, sdKgsPerHour,
                pickers.Count(),
                gpickers.FindIndex(a => a.EmployeeId == p.EmployeeId) + 1,
                p.Cost
            )).ToList();
    }
}
