/*
 * Checks that YummyWeek maps any day to its Monday-to-Sunday week with ISO year and week numbers,
 * compares weeks by that Monday and steps through them, and that YummyFinYear runs from 1 July to
 * 30 June.
 */
using Yummy.Types;

namespace Yummy.Tests;

public class YummyWeekTests
{
    [Theory]
    [InlineData("2024-12-29", "2024-12-23", 2024, 52)] // Sunday belongs to the week of the Monday before
    [InlineData("2024-12-30", "2024-12-30", 2025, 1)]  // ISO week 1 of 2025 starts in December 2024
    public void FromDate_GivesMondayAndIsoNumbers(string day, string monday, int year, int week)
    {
        // AddHours(15) checks that the time of day is dropped: 2024-12-29 at 15:00 must still give
        // Monday 2024-12-23 at midnight.
        var w = YummyWeek.FromDate(DateTime.Parse(day).AddHours(15));

        Assert.Equal(DateTime.Parse(monday), w.Date);
        Assert.Equal((year, week), (w.Year, w.Week));
        Assert.Equal(w.Date.AddDays(6), w.EndDate);
    }

    [Fact]
    public void Weeks_AreEqualByMonday_AndStepByWeek()
    {
        var a = YummyWeek.FromDate(new DateTime(2024, 3, 6));
        var b = YummyWeek.FromDate(new DateTime(2024, 3, 10));

        Assert.Equal(a, b);
        // EachWeekUpTo counts both ends, so from a to two weeks on yields 3 weeks, and an end
        // before the start yields none.
        Assert.Equal(3, a.EachWeekUpTo(a.GetNextWeek().GetNextWeek()).Count());
        Assert.Empty(a.EachWeekUpTo(a.GetLastWeek()));
    }

    [Theory]
    [InlineData("2024-06-30", 2024)] // June closes the year that started the July before
    [InlineData("2024-07-01", 2025)]
    public void FinYear_OfADay_EndsOnTheNext30June(string day, int endYear)
    {
        var fy = YummyFinYear.CreateFrom(DateTime.Parse(day));

        Assert.Equal(new DateTime(endYear, 6, 30), fy.EndDate);
        Assert.Equal(new DateTime(endYear - 1, 7, 1), fy.StartDate);
    }
}
