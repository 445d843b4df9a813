/*
 * Combines the employee, basic and image queries into one client, adding lookup by worker id, an
 * employer check and a manual-entry validation enum.
 */
using Yummy.Types;

namespace Yummy.Employees
{
    public interface IEmployeeClient : IEmployeeQuery, IBasicQuery<EmployeeSummary, int>, IEmployeeImageQuery
    {
        EmployeeSummary GetEmployeeSummaryByWorkerId(long workerId);

        bool WorksForEmployer(int employeeId, int contractorId);
    }

    public enum EmployeeManualEntryValidationType
    {
        EmployeeId,
        WorkerCode,
        TagNumber
    }
}
