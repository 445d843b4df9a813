/*
 * A flat record with settable properties for storing an employee summary in SQLite. Static methods
 * copy the same eight fields each way between it and EmployeeSummary, for one employee or for a
 * whole sequence. Each sequence method builds a list eagerly, so its source is enumerated once,
 * before the method returns.
 */
namespace GalviVan.DataStore;


using System.Collections.Generic;

using Yummy.Employees;

public class SqliteEmployee
{
    /// <summary>
    /// Nullable, unlike EmployeeId, and passed last to the EmployeeSummary constructor.
    /// </summary>
    public long? WorkerId { get; set; }
    public int EmployeeId { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? KnownAs { get; set; }
    public int ContractorId { get; set; }
    public int? RecruiterId { get; set; }
    public bool IsActive { get; set; }
    
    public static SqliteEmployee FromEmployee(EmployeeSummary employee)
    {
        return new SqliteEmployee
        {
            WorkerId = employee.WorkerId,
            EmployeeId = employee.EmployeeId,
            FirstName = employee.FirstName,
            LastName = employee.LastName,
            KnownAs = employee.KnownAs,
            IsActive = employee.IsActive,
            ContractorId =  employee.ContractorId,
            RecruiterId = employee.RecruiterId
        };
    }

    public static EmployeeSummary ToEmployee(SqliteEmployee employee)
    {
        // The arguments are positional: EmployeeId, first name, last name, known-as name,
        // IsActive, ContractorId, RecruiterId, WorkerId. A change to that order must be matched
        // here and in ToManyEmployees.
        return new EmployeeSummary(employee.EmployeeId, employee.FirstName, employee.LastName,
            employee.KnownAs, employee.IsActive, employee.ContractorId, employee.RecruiterId, employee.WorkerId);
    }

    public static IEnumerable<SqliteEmployee> FromManyEmployees(IEnumerable<EmployeeSummary> employees)
    {
        var convertedEmployees = new List<SqliteEmployee>();
        foreach (var employee in employees)
        {
            // This repeats FromEmployee's field mapping inline, so a field added to one must be
            // added to the other.
            var convertedEmployee = new SqliteEmployee
            {
                WorkerId = employee.WorkerId,
                EmployeeId = employee.EmployeeId,
                FirstName = employee.FirstName,
                LastName = employee.LastName,
                KnownAs = employee.KnownAs,
                IsActive = employee.IsActive,
                ContractorId =  employee.ContractorId,
                RecruiterId = employee.RecruiterId
            };

            convertedEmployees.Add(convertedEmployee);
        }

        return convertedEmployees;
    }

    public static IEnumerable<EmployeeSummary> ToManyEmployees(IEnumerable<SqliteEmployee> employees)
    {
        var convertedEmployees = new List<EmployeeSummary>();
        foreach (var employee in employees)
        {
            // Same positional order as ToEmployee.
            var convertedEmployee = new EmployeeSummary(employee.EmployeeId, employee.FirstName,
                employee.LastName, employee.KnownAs, employee.IsActive, employee.ContractorId,
                employee.RecruiterId, employee.WorkerId);

            convertedEmployees.Add(convertedEmployee);
        }

        return convertedEmployees;
    }
}
