/*
 * Describes an employee's pending pay for a payroll week and its contractor, as a class, a flat
 * per-location record keyed by period start date, and a record holding several location ids.
 */
using System;
using Yummy.Types;

namespace Yummy.Payroll
{
    public class EmployeePayPending
    {
        public EmployeePayPending(YummyWeek payrollWeek, int employeeId, string employeeName, decimal? approxWage, int contractorId, string contractorName)
        {
            PayrollWeek = payrollWeek;
            EmployeeId = employeeId;
            EmployeeName = employeeName;
            ApproxWage = approxWage;
            ContractorId = contractorId;
            ContractorName = contractorName;
        }

        /// <summary>
        /// Private setters are assigned only by the constructor, so these values stay fixed after
        /// creation.
        /// </summary>
        public YummyWeek PayrollWeek { get; private set; }
        public int EmployeeId { get; private set; }
        public string EmployeeName { get; private set; }
        public decimal? ApproxWage { get; private set; }
        public int ContractorId { get; private set; }
        public string ContractorName { get; private set; }
    }

    public record EmployeePayPendingLocationDto(DateTime PeriodStart, int EmployeeId, string EmployeeName, decimal? ApproxWage, int ContractorId, string ContractorName, int LocationId);

    /// <summary>
    /// One record can cover several locations, unlike the DTO's single LocationId.
    /// </summary>
    public record EmployeePayPendingLocation(YummyWeek PayrollWeek, int EmployeeId, string EmployeeName, decimal? ApproxWage, int ContractorId, string ContractorName, int[] LocationIds);
}
