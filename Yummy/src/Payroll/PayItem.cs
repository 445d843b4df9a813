/*
 * Turns payroll line items into cost summaries: pay items are grouped by activity, pay item type
 * and location, and each group becomes one BasicCost with its summed amount and the matching
 * activity's description and division code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;

using Yummy.Financial;
using Yummy.Work;
using System.Net.Mail;

namespace Yummy.Payroll
{
    /// <summary>
    /// PayItem represents a payroll line item
    /// </summary>
    /// <param name="RecruiterId">For future use; Intended for use for recruiters that may supervise work managed by another.</param>
    public record PayItem(int EmployeeId, int? PayslipId, int ContractorId, int? RecruiterId, DateTime? WorkDate, int PayItemTypeId, int? ActivityId, int? LocationId,
string? Description, string? UnitName, string? UnitMeasure, decimal? Quantity, decimal? Rate, decimal Amount, decimal? HoursWorked, int? SessionId)
    {
        /// <summary>
        /// The query is deferred, so it runs again on every enumeration, and the activities are
        /// scanned once per group; an activity id with no match yields a null description and
        /// division code.
        /// </summary>
        public static IEnumerable<BasicCost> ToBasicCosts(IEnumerable<PayItem> pitems, IEnumerable<TimesheetActivity> activities)
        {
            // Null activity or location ids form their own groups. For example, items of activity
            // 5, type 1 and no location with amounts 10 and 15 give one BasicCost with location 0
            // and cost 25.
            return from pi in pitems
                   group pi by new { pi.ActivityId, pi.PayItemTypeId, pi.LocationId } into g
                   select new
                   {
                       ActivityId = g.Key.ActivityId,
                       PayItemTypeId = g.Key.PayItemTypeId,
                       LocationId = g.Key.LocationId,
                       Cost = g.Sum(a => a.Amount),
                   } into pi
                   select new BasicCost(activities.Where(act => act.Id == pi.ActivityId)?.Select(act2 => act2.Description)?.FirstOrDefault(),
                       pi.PayItemTypeId,
                       pi.LocationId ?? 0,
                       activities.Where(act => act.Id == pi.ActivityId)?.Select(act2 => act2.DivisionCode)?.FirstOrDefault(),
                       pi.Cost);
        }
    }
}
