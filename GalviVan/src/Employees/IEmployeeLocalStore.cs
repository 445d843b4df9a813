using System.Threading.Tasks;
using GalviVan.DataStore;
using Yummy.Employees;

namespace GalviVan.Employees;

/// <summary>
///  Employee Summary Data Source that works locally
/// </summary>
public interface IEmployeeLocalStore : IChangeTrackingMergeableDatastore<EmployeeSummary>
{
    /// <summary>
    /// Looks up one employee summary by employee id.
    /// </summary>
    Task<EmployeeSummary> Get(int employeeId);
}
