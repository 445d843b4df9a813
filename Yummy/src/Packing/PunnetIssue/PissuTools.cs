/*
 * Derives the setup of a punnet-issue pay run from one week's packing events: which punnet types
 * appear, which employees packed and on which days issues happened. Each finder filters events by
 * kind (opening, issue or closing), collects distinct ids or dates, and then keeps the matching
 * entries of the full list. ScanForConfig calls three of the finders and wraps their results,
 * together with the week's date, in a PunnetIssuePayRunConfig.
 */
using Yummy.Employees;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Packing.PunnetIssue
{
    public static class PissuTools
    {
        /// <summary>
        /// Events that are not openings, issues or closings add no ids. A type whose id never
        /// appears in the week is left out, and the result is sorted by PayslipDesc.
        /// </summary>
        public static PunnetType[] FindActivePunnetTypes(IEnumerable<PunnetType> allPunnetTypes, IEnumerable<PackingPunnet> weekEvents)
        {
            var opens = weekEvents.Where(a => a.IsOpening());
            var issues = weekEvents.Where(a => a.IsIssue());
            var closes = weekEvents.Where(a => a.IsClosing());
            int[] punnetIds = opens.Select(a => a.PunnetTypeId)
                .Concat(issues.Select(i => i.PunnetTypeId))
                .Concat(closes.Select(c => c.PunnetTypeId))
                .Distinct().ToArray();
            return allPunnetTypes.Where(a => punnetIds.Contains(a.PunnetTypeId)).OrderBy(pun => pun.PayslipDesc).ToArray();
        }

        /// <summary>
        /// Works like FindActivePunnetTypes but also adds types closed last week, so such a type is
        /// included even if it has no events this week.
        /// </summary>
        public static PunnetType[] FindPotentialPunnetTypes(IEnumerable<PunnetType> allPunnetTypes, IEnumerable<PackingPunnet> weekEvents, IEnumerable<PackingPunnet> lastWeekClosings)
        {
            var opens = weekEvents.Where(a => a.IsOpening());
            var issues = weekEvents.Where(a => a.IsIssue());
            var closes = weekEvents.Where(a => a.IsClosing());
            var carried = lastWeekClosings.Where(a => a.IsClosing());
            int[] punnetIds = opens.Select(a => a.PunnetTypeId)
                .Concat(issues.Select(i => i.PunnetTypeId))
                .Concat(closes.Select(c => c.PunnetTypeId))
                .Concat(carried.Select(c => c.PunnetTypeId))
                .Distinct().ToArray();
            return allPunnetTypes.Where(a => punnetIds.Contains(a.PunnetTypeId)).OrderBy(pun => pun.PayslipDesc).ToArray();
        }

        /// <summary>
        /// Only openings and issues name packers, so an employee who appears only in closing events
        /// is not returned. The result is sorted by EmployeeId.
        /// </summary>
        public static IEnumerable<EmployeeSummary> FindPackers(IEnumerable<EmployeeSummary> allEmployees, IEnumerable<PackingPunnet> weekEvents)
        {
            var opens = weekEvents.Where(a => a.IsOpening());
            var issues = weekEvents.Where(a => a.IsIssue());
            var packerIds = opens.Select(a => a.EmployeeId).Concat(issues.Select(i => i.EmployeeId)).Distinct();
            return allEmployees.Where(a => packerIds.Contains(a.EmployeeId)).OrderBy(a => a.EmployeeId);
        }

        /// <summary>
        /// The time of day is dropped, so several issues on one day give a single entry. Days with
        /// only openings or closings are not listed.
        /// </summary>
        public static DateTime[] FindDays(IEnumerable<PackingPunnet> weekEvents)
        {
            var issues = weekEvents.Where(a => a.IsIssue()).Select(a => a.IssuedAt.Date).Distinct().OrderBy(a => a);
            return issues.ToArray();
        }

        public static PunnetIssuePayRunConfig ScanForConfig(YummyWeek week, IEnumerable<EmployeeSummary> allEmployees, IEnumerable<PunnetType> allPunnetTypes, IEnumerable<PackingPunnet> weekEvents)
        {
            var punsked = FindActivePunnetTypes(allPunnetTypes, weekEvents);
            var packers = FindPackers(allEmployees, weekEvents);
            DateTime[] daySkeds = FindDays(weekEvents);
            return new PunnetIssuePayRunConfig(week.Date, punsked.ToArray(), packers.ToArray(), daySkeds);
        }
    }
}
