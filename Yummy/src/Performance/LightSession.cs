/*
 * Represents a work session in light form: it meets ISessionStats without contractor, cost or unit
 * data, and time-set events can change its start, finish and lunch. ToWorkSession turns it into a
 * full WorkSession by totalling the work units of the given workers. Lunch hours live in a private
 * field rather than a positional parameter and stay 0 until SetLunch or Apply sets them.
 */
using System.Text.Json.Serialization;

namespace Yummy.Performance;

public record LightSession(int? SessionId, string SessionTitle, DateTime WorkDate, 
  string DivisionCode, string DivisionName, int LocationId, 
  string LocationName, int ActivityId, string ActivityName, string OrgCode,
  int WorkerCount, DateTimeOffset StartTime, DateTimeOffset? FinishTime, bool IsOngoing,
  WorkSourceTable Table) : ISessionStats {

  [JsonIgnore] public int? ContractorId => null;
  [JsonIgnore] public string? ContractorName => null;
  [JsonIgnore] public decimal? Cost => null;
  /// <summary>
  /// With no title this is ActivityName or an empty string; otherwise the title, a space and the
  /// activity, e.g. "Night" and "Picking" give "Night Picking".
  /// </summary>
  [JsonIgnore] public string SessionDescription => SessionTitle != null ? SessionTitle + " " + ActivityName : ActivityName ?? "";

  /// <summary>
  /// A light session carries no unit stats.
  /// </summary>
  public ISessionStatsUnit[] GetUnits() => [];

  /// <summary>
  /// Re-declaring these positional properties with private setters lets Apply change them after
  /// construction.
  /// </summary>
  public DateTimeOffset StartTime { get; private set; } = StartTime;
  public DateTimeOffset? FinishTime { get; private set; } = FinishTime;
  private double lunchHours;
  public double GetLunch() => lunchHours;
  public void SetLunch(double lunchHours) => this.lunchHours = lunchHours;

  /// <summary>
  /// Start, finish and lunch from the event, as WorkSession.Apply does.
  /// </summary>
  public void Apply(Yummy.Work.SessionTimeSetEvent msg) {
    if (msg.StartTime.HasValue) StartTime = new DateTimeOffset(msg.StartTime.Value, StartTime.Offset);
    if (msg.FinishTime.HasValue) FinishTime = new DateTimeOffset(msg.FinishTime.Value, StartTime.Offset);
    if (msg.LunchTime.HasValue) lunchHours = msg.LunchTime.Value;
  }

  public WorkSessionVars GetVars () =>
    new (SessionId, SessionTitle, WorkDate, DivisionCode, LocationId, ActivityId, Table);

  public WorkSession ToWorkSession(IEnumerable<IPerfWorker> workers) {     
    // The first grouping sums each unit/pay-variant pair across all workers, so quantities 3 and 4
    // become 7, and it keeps the first rate seen. The second grouping gathers those sums per unit,
    // and a null PayBy becomes its default value.
    var units =
      from p in workers
      from a in p.WorkUnits
      from b in a.PayVariants
      group new { Unit = a, Variant = b } by new {
        a.UnitId, a.UnitName, a.PayBy, b.PayById, b.Name
      } into g
      select new { 
        g.Key.UnitId, g.Key.UnitName, g.Key.PayBy, g.Key.PayById, g.Key.Name, Price = g.Sum(a => a.Variant.Quantity), g.First().Unit.Rate
      } into sums
      group sums by new { sums.UnitId, sums.UnitName, sums.PayBy } into g
      select new Performance.WorkSessionUnit(g.Key.UnitId, g.Key.UnitName,
        payVariants: g.Select(a => new PayVariantQuantity(
          a.PayById, a.Name, a.Price
        )).ToArray(), payBy: g.Key.PayBy.GetValueOrDefault(), rate: g.First().Rate);

    return new WorkSession(SessionId, SessionTitle, WorkDate, DivisionCode, DivisionName, LocationId, 
      LocationName, ActivityId, ActivityName, ContractorId, ContractorName,
      unitStats: [.. units], WorkerCount, StartTime, FinishTime, IsOngoing, Table
    );
  }

}
