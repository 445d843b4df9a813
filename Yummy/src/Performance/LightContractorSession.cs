/*
 * Collapses per-contractor session rows into one LightSession per session. Rows that share the
 * session, date, division, location, activity, org code and source table are merged; the
 * contractor and employer fields drop out, and the worker counts and times are combined.
 */
namespace Yummy.Performance;


/// <summary>
/// Holds one contractor's share of a session, with its own worker count, start and finish times.
/// </summary>
public record LightContractorSession(int? SessionId,
                                     string SessionTitle,
                                     DateTime WorkDate,
                                     string DivisionCode,
                                     string DivisionName,
                                     int LocationId,
                                     string LocationName,
                                     int ActivityId,
                                     string ActivityName,
                                     int ContractorId,
                                     string ContractorName,
                                     int EmployerId,
                                     string OrgCode,
                                     int WorkerCount,
                                     DateTimeOffset StartTime,
                                     DateTimeOffset? FinishTime,
                                     bool IsOngoing,
                                     WorkSourceTable Table)
{
    /// <summary>
    /// The result is lazy, so every enumeration regroups the input; an empty input gives an empty
    /// sequence.
    /// </summary>
    public static IEnumerable<LightSession> ToLightSessions(IEnumerable<LightContractorSession> contractorSessions)
    {
        // The anonymous key compares by value, so rows with a null SessionId still merge. For
        // example, rows with 3 and 5 workers starting at 7:30 and 8:00 give one session of 8
        // workers starting at 7:30. The nullable Max skips nulls.
        return contractorSessions.GroupBy(cs => new
        {
            cs.SessionId,
            cs.SessionTitle,
            cs.WorkDate,
            cs.DivisionCode,
            cs.DivisionName,
            cs.LocationId,
            cs.LocationName,
            cs.ActivityId,
            cs.ActivityName,
            cs.OrgCode,
            cs.Table
        })
        .Select(g => new LightSession(g.Key.SessionId,
                                      g.Key.SessionTitle,
                                      g.Key.WorkDate,
                                      g.Key.DivisionCode,
                                      g.Key.DivisionName,
                                      g.Key.LocationId,
                                      g.Key.LocationName,
                                      g.Key.ActivityId,
                                      g.Key.ActivityName,
                                      g.Key.OrgCode,
                                      g.Sum(a => a.WorkerCount),
                                      g.Min(a => a.StartTime),
                                      g.Max(a => a.FinishTime),
                                      g.Any(a => a.IsOngoing),
                                      g.Key.Table));
    }
}
