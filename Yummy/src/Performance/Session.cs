/*
 * Holds one work session as an immutable record: the constructor copies each argument into a
 * get-only property, and record equality compares every value, so sessions sharing a SessionGuid
 * but differing in ModifiedAt are unequal.
 */
namespace Yummy.Performance;

public record Session
{
    /// <summary>
    /// Arguments are stored without validation, so a FinishTime before StartTime is accepted.
    /// </summary>
    public Session(DateTime workDate, Guid sessionGuid, int? sessionId, string sessionTitle, string divisionCode, int locationId, int activityId, DateTime startTime, DateTime finishTime, double lunchTimeOverride, DateTimeOffset createdAt, DateTimeOffset modifiedAt)
    {
        WorkDate = workDate;
        SessionGuid = sessionGuid;
        SessionId = sessionId;
        SessionTitle = sessionTitle;
        DivisionCode = divisionCode;
        LocationId = locationId;
        ActivityId = activityId;
        StartTime = startTime;
        FinishTime = finishTime;
        LunchTimeOverride = lunchTimeOverride;
        CreatedAt = createdAt;
        ModifiedAt = modifiedAt;
    }

    public DateTime WorkDate { get; }

    public Guid SessionGuid { get; }

    /// <summary>
    /// Nullable, unlike SessionGuid, so this id may be absent.
    /// </summary>
    public int? SessionId { get; }

    public string SessionTitle { get; }

    public string DivisionCode { get; }

    public int LocationId { get; }

    public int ActivityId { get; }

    public DateTime StartTime { get; }

    public DateTime FinishTime { get; }

    public double LunchTimeOverride { get; }

    public DateTimeOffset CreatedAt { get; }

    public DateTimeOffset ModifiedAt { get; }
}
