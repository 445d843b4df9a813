/*
 * Groups warnings by station name, ranks the stations by how many warnings each has, and lists the
 * distinct employees who issued them.
 */
namespace Yummy.Performance;

using System;
using System.Collections.Generic;
using System.Linq;

public class StationWarning
{
    public StationWarning(string stationName, int warningCount, int[] issuers)
    {
        this.StationName = stationName;
        this.WarningCount = warningCount;
        this.Issuers = issuers;
    }
    public string StationName { get; private set; }
    public int WarningCount { get; private set; }
    public int[] Issuers { get; private set; }

    public string IssuersText => string.Join(",", this.Issuers.Select(a => a.ToString()));

    /// <summary>
    /// Stations with equal counts keep the order in which they first appear. For example, warnings
    /// at one station issued by 5, 5 and nobody give WarningCount 3 and Issuers [5].
    /// </summary>
    public static StationWarning[] FromWarnings(IEnumerable<Warning> warnings) =>
        warnings
            .GroupBy(w => w.StationName)
            .OrderByDescending(g => g.Count())
            .Select(g => new { StationName = g.Key, Warnings = g, WarningCount = g.Count() })
            .Select(s => new StationWarning(
                s.StationName,
                s.WarningCount,
                s.Warnings.Where(a => a.IssuedBy != null).Select(a => a.IssuedBy.Value).Distinct().ToArray()))
            .ToArray();
}
