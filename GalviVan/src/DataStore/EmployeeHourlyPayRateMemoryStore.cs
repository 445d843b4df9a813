/*
 * Keeps hourly pay rates in the change-tracking lookup store, keyed by EmployeeId, so each
 * employee holds one rate.
 */
using Yummy.Employees;

namespace GalviVan.DataStore
{
    public class EmployeeHourlyPayRateMemoryStore : ChangeTrackingLookupMemoryStore<EmployeeHourlyPayRate, int>
    {
        public EmployeeHourlyPayRateMemoryStore() : base(a => a.EmployeeId)
        {
        }
    }
}
