using Yummy.Employees;
using Yummy.Sync;

namespace GalviVan.Employees;

/// <summary>
/// The employee summary web query as the employee sync slave reads it: change-tracking pulls.
/// </summary>
public interface IEmployeeSummaryClientWebQuery : IChangeTrackingQuery<EmployeeSummary>
{
}
