/*
 * Summary statistics for one work session: its division, location, activity, optional contractor,
 * worker count, times, cost and description, plus the WorkSourceTable it was built from.
 * FinishTime is nullable and sits beside the IsOngoing flag. Lunch is read through GetLunch and
 * written through SetLunch, both in hours as a double. Apply accepts a SessionTimeSetEvent
 * message, and GetVars yields the WorkSessionVars used to query the session further.
 */
using System;
using Yummy.Work;

namespace Yummy.Performance
{
    public interface ISessionStats
    {
        int? SessionId { get; }
        string SessionTitle { get; }
        DateTime WorkDate { get; }
        string DivisionCode { get; }
        string DivisionName { get; }
        int LocationId { get; }
        string LocationName { get; }
        int ActivityId { get; }
        string ActivityName { get; }
        int? ContractorId { get; }
        string ContractorName { get; }
        ISessionStatsUnit[] GetUnits();
        int WorkerCount { get; }
        DateTimeOffset StartTime { get; }
        DateTimeOffset? FinishTime { get; }
        bool IsOngoing { get; }
        WorkSourceTable Table { get; }
        WorkSessionVars GetVars();
        decimal? Cost { get; }
        string SessionDescription { get; }
        double GetLunch();
        void SetLunch(double lunchHours);
        void Apply(SessionTimeSetEvent msg);
    }

    /// <summary>
    /// Values are explicit and skip 2, so stored numbers must keep their meaning. Aggregate is 0,
    /// which is also the default of an unset field of this type.
    /// </summary>
    public enum WorkSourceTable
    {
        Aggregate = 0,
        Timesheet = 1,
        TeamPick = 3,
        PickRecord = 4,
        PackingPunnet = 5,
        PackingTray = 6,
        Piecework = 7
    }
}
