using System.Globalization;

namespace Yummy.Types;

/// <summary>
/// A Monday-to-Sunday week, named by its Monday. Year and Week are its ISO 8601 numbers, as the
/// server routes {year}/{week} use them. Two weeks with the same Monday are equal.
/// </summary>
public record YummyWeek : IDateRange
{
    public YummyWeek(DateTime date)
    {
        Date = GetMondayBack(date);
    }

    public DateTime Date { get; }
    public DateTime StartDate => Date;
    public DateTime EndDate => Date.AddDays(6);
    public DateTime From => Date;
    public DateTime To => Date.AddDays(7);
    public int Year => ISOWeek.GetYear(Date);
    public int Week => ISOWeek.GetWeekOfYear(Date);

    public static YummyWeek FromDate(DateTime date) => new(date);

    public static DateTime GetMondayBack(DateTime date) => date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));

    public YummyWeek GetNextWeek() => new(Date.AddDays(7));

    public YummyWeek GetLastWeek() => new(Date.AddDays(-7));

    /// <summary>
    /// This week and each one after it up to and including last.
    /// </summary>
    public IEnumerable<YummyWeek> EachWeekUpTo(YummyWeek last)
    {
        for (var w = this; w.Date <= last.Date; w = w.GetNextWeek())
            yield return w;
    }

    public override string ToString() => $"{Year}/{Week}";
}
