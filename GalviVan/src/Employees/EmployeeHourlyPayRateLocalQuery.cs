/*
 * Answers hourly pay rate lookups by int key from the given data store and memory store, using
 * only inherited behaviour.
 */
using GalviVan.DataStore;
using Yummy.Employees;

namespace GalviVan.Employees
{
    public class EmployeeHourlyPayRateLocalQuery: SimpleLocalQuery<EmployeeHourlyPayRate, int>
    {
        public EmployeeHourlyPayRateLocalQuery(IBasicDatastore<EmployeeHourlyPayRate> datastore, IMemoryStore<EmployeeHourlyPayRate, int> memstore) : base(datastore, memstore)
        {
        }
    }
}
