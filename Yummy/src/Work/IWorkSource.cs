/*
 * A named source of work details for a date range. Optional flags, all false by default, collapse
 * the details by period, employee id or rate.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Work
{
    public interface IWorkSource
    {
        string Name { get; }
        Task<IEnumerable<WorkDetails>> GetWorkDetail(IDateRange dateRange,
            bool collapsePeriod = false, bool collapseEmployeeId = false, bool collapseRate = false);
    }
}
