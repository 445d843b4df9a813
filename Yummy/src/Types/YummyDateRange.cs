namespace Yummy.Types;

/// <summary>
/// The days from first to last, both included.
/// </summary>
public class YummyDateRange : IDateRange
{
    public YummyDateRange(DateTime first, DateTime last)
    {
        StartDate = first.Date;
        EndDate = last.Date;
    }

    public DateTime StartDate { get; }
    public DateTime EndDate { get; }
    public DateTime From => StartDate;
    public DateTime To => EndDate.AddDays(1);
}
