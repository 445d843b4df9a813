/*
 * Reads donga data and occupancy data from the web API. Each method sends a GET under the "dongas"
 * route, with a 30-second timeout, and returns the decoded body.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Employees;
using Yummy.Types;
using Yummy.Serialisation;

namespace GalviVan.Employees
{
    public class DongasWebQuery: IDongasQuery
    {
        readonly YummyWebApiClient webApi;
        private const string path = "dongas";
        public DongasWebQuery(YummyWebApiClient webApi)
        {
            this.webApi = webApi;
        }

        public async Task<DongaOccupancyRecord> GetDongaOccupancyRecordAsync(int employeeId)
        {
            // For employee 7 this requests "dongas/employee/7"; GetPreviousOccupancyRecordsAsync
            // uses "dongas/employee/previous/7" instead.
            return await webApi.GetAsync<DongaOccupancyRecord>($"{path}/employee/{employeeId}", timeoutSeconds: 30);
        }

        public async Task<List<DongaOccupancyRecord>> GetDongaOccupancyRecordsAsync(int dongaId)
        {
            // "dwellers/records/{id}" returns occupancy records, while GetDongaOccupants uses
            // "dwellers/{id}" to get employee summaries for the same donga.
            return await webApi.GetAsync<List<DongaOccupancyRecord>>($"{path}/dwellers/records/{dongaId}", timeoutSeconds: 30);
        }

        public async Task<List<DongaOccupancyRecord>> GetDongasOccupancyOverviewAsync()
        {
            return await webApi.GetAsync<List<DongaOccupancyRecord>>($"{path}/dwellers/overview", timeoutSeconds: 30);
        }

        public async Task<List<Donga>> GetDongasAsync()
        {
            // The list of all dongas comes from the route root, "dongas/", including the trailing
            // slash.
            return await webApi.GetAsync<List<Donga>>($"{path}/", timeoutSeconds: 30);
        }

        public async Task<List<EmployeeSummary>> GetDongaOccupants(int dongaId)
        {
            return await webApi.GetAsync<List<EmployeeSummary>>($"{path}/dwellers/{dongaId}", timeoutSeconds: 30);
        }

        public async Task<List<DongaOccupancyRecord>> GetPreviousOccupancyRecordsAsync(int employeeId)
        {
            return await webApi.GetAsync<List<DongaOccupancyRecord>>($"{path}/employee/previous/{employeeId}", timeoutSeconds: 30);
        }

        public async Task<List<RentInfoRecord>> GetCurrentRentInfoAsync()
        {
            return await webApi.GetAsync<List<RentInfoRecord>>($"{path}/employee/rent",  timeoutSeconds: 30);
        }
        public async Task<List<WeeklyRentReport>> GetWeeklyRentAudit(int employeeId)
        {
            return await webApi.GetAsync<List<WeeklyRentReport>>($"{path}/employee/audit/{employeeId}", timeoutSeconds: 30);
        }


    }
}
