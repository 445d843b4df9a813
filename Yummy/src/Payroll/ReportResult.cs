using System.Collections.Generic;
using System.Threading.Tasks.Sources;

namespace Yummy.Payroll
{
    /// <summary>
    /// Track the resulting report.
    /// </summary>
    public record ReportResult(IEnumerable<InHousePayrollReport> InHousePayrollReports,
                               IEnumerable<InHousePayrollReport> ContractorBusinessPayrollReports,
                               IEnumerable<InHousePayrollReport> RecruiterPayrollReports);

}
