/*
 * An immutable export row whose date, employee id, payroll category, units and job are all set by
 * the constructor. ReportWork.MyobExportCSV writes them as CSV columns in that order.
 */
namespace ZensaRix.Work.WorkReports
{
    public class MyobReportItem
    {
        public MyobReportItem(DateTime date, int employeeId, string payrollCategory, double units, string job)
        {
            Date = date;
            EmployeeId = employeeId;
            PayrollCategory = payrollCategory;
            Units = units;
            Job = job;
        }

        public DateTime Date { get; }
        public int EmployeeId { get; }
        public string PayrollCategory { get; }
        public double Units { get; }
        public string Job { get; }
    }
}
