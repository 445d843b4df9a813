/*
 * Builds one row of punnet issue counts per requested day. GetDailyIssues groups events by work
 * date and counts each group across the punnet type set; the rows follow the order of daySet, not
 * the order of the event dates.
 */
using Yummy.List;

namespace Yummy.Packing.PunnetIssue;

public class DailyIssueViewModel
{
    public DailyIssueViewModel(DateTime date, PunnetCountViewModel[] issues)
    {
        Date = date;
        Issues = issues;
    }

    public DateTime Date { get; private set; }
    public PunnetCountViewModel[] Issues { get; private set; }

    public static DailyIssueViewModel[] GetDailyIssues(
        IEnumerable<PackingPunnet> events,
        DateTime[] daySet,
        PunnetType[] punnetSet
    )
    {
        var dayGroups = events
            .GroupBy(env => env.WorkDate)
            .OrderBy(dayGroup => dayGroup.Key)
            .Select(dayGroup => new DailyIssueViewModel(
                dayGroup.Key,
                PunnetCountViewModel.GetIssues(dayGroup, punnetSet)
            ));

        return daySet
            .Select(a =>
            {
                var dayGroup = dayGroups.FirstOrDefault(b => b.Date == a);
                // A day with no events still gets a row of empty counts, so every row has an entry
                // for each punnet type. Events whose work date is not in daySet get no row.
                if (dayGroup == null)
                {
                    dayGroup = new DailyIssueViewModel(
                        a,
                        PunnetCountViewModel.GetEmptyCounts(punnetSet)
                    );
                }
                return dayGroup;
            })
            .ToArray();
    }
}
