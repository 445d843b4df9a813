/*
 * Pulls every hourly pay rate from the web API for sync in a single binary-serialised request.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Employees;
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Employees
{
    internal class EmployeeHourlyPayRateWebQuery : IBasicSyncQuery<EmployeeHourlyPayRate>
    {
        readonly YummyWebApiClient webapi;
        private readonly string path = "employee";

        public EmployeeHourlyPayRateWebQuery(YummyWebApiClient webapi)
        {
            this.webapi = webapi;
        }

        public async Task<ResultMessage<IEnumerable<EmployeeHourlyPayRate>>> PullAllAsync()
        {
            try
            {
                // Requests "employee/hourlypayrates" with a 30-second timeout. Any exception
                // becomes a failed result carrying its message, so callers always receive a
                // ResultMessage.
                var result = await webapi.GetExpectResultMessageAsync<IEnumerable<EmployeeHourlyPayRate>>($"{path}/hourlypayrates",
                    serializationMethod: SerializationMethod.Binary,
                    timeoutSeconds: 30);
                return result;
            }
            catch (Exception e)
            {
                return ResultMessage<IEnumerable<EmployeeHourlyPayRate>>.Fail(e.Message);
            }
        }
    }
}
