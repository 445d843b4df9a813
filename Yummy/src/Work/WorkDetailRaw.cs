/*
 * Flat row of one employee's work on a date: activity, division, optional location, unit name and
 * measure, quantity and optional rate. The class itself sets only defaults, since every setter is
 * private.
 */
using System;

namespace Yummy.Work
{
    public class WorkDetailRaw
    {
    

        public WorkDetailRaw()
        {
        }

        public DateTime WorkDate { get; private set; }
        public int EmployeeId { get; private set; }
        public int ActivityId { get; private set; }
        public string DivisionCode { get; private set; }
        public int? LocationId { get; private set; }
        public string UnitName { get; private set; }
        public string UnitMeasure { get; private set; }
        public decimal Quantity { get; private set; }
        public decimal? Rate { get; private set; }
    }
}
