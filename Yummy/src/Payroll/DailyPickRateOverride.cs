/*
 * Holds one approved pick-rate override for a single work date: the approved rate, an optional
 * lunch time override, who approved it and when, and notes. Values are set only through the
 * constructor, and LunchTimeOverride and ApprovedAt may be null.
 */
using System;

namespace Yummy.Payroll
{
    public class DailyPickRateOverride
    {
        public DailyPickRateOverride(DateTime workDate, float? lunchTimeOverride, decimal approvedRate, string approvedBy, DateTimeOffset? approvedAt, string notes)
        {
            WorkDate = workDate;
            LunchTimeOverride = lunchTimeOverride;
            ApprovedRate = approvedRate;
            ApprovedBy = approvedBy;
            ApprovedAt = approvedAt;
            Notes = notes;
        }

        public DateTime WorkDate { get; private set; }
        public float? LunchTimeOverride { get; private set; }
        public decimal ApprovedRate { get; private set; }
        public string ApprovedBy { get; private set; }
        public DateTimeOffset? ApprovedAt { get; private set; }
        public string Notes { get; private set; }
    }
}
