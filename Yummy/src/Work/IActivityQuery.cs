namespace Yummy.Work;

/// <summary>
/// The timesheet activities, keyed by id.
/// </summary>
public interface IActivityQuery : IBasicQuery<TimesheetActivity, int>
{
}
