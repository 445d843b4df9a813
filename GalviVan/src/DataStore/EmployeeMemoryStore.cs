/*
 * Keeps employee summaries in the change-tracking lookup store, keyed by EmployeeId.
 */
using Yummy.Employees;

namespace GalviVan.DataStore
{
    public class EmployeeMemoryStore : ChangeTrackingLookupMemoryStore<EmployeeSummary, int>
    {
        public EmployeeMemoryStore() : base(a => a.EmployeeId)
        {
        }
    }
}
