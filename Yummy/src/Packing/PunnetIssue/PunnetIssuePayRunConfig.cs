/*
 * Bundles the settings of a punnet-issue pay run: the week start, the punnet types, the packers
 * and the days to cover. The arrays are stored as passed, so later changes to their elements show
 * through this object.
 */
using Yummy.Employees;
using Yummy.List;

namespace Yummy.Packing.PunnetIssue
{
    public class PunnetIssuePayRunConfig
    {
        public PunnetIssuePayRunConfig(DateTime weekStarting, PunnetType[] punnetTypes, EmployeeSummary[] packers, DateTime[] daySet)
        {
            WeekStarting = weekStarting;
            PunnetTypes = punnetTypes;
            Packers = packers;
            DaySet = daySet;
        }

        public DateTime WeekStarting { get; private set; }
        public PunnetType[] PunnetTypes { get; private set; }
        public EmployeeSummary[] Packers { get; private set; }
        public DateTime[] DaySet { get; private set; }
    }
}
