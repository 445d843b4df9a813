/*
 * Fetches accumulated-hours report records from the web API.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Employees;
using Yummy.Serialisation;
using Yummy.Types;

namespace GalviVan.Employees
{
    public class EmployeeReportWebQuery : IEmployeeReportQuery
    {
        private const string path = "employeereport";

        readonly YummyWebApiClient webapi;
        

        public EmployeeReportWebQuery(YummyWebApiClient api)
        {
            webapi = api;
        }

        
        /// <summary>
        /// The date is written as yyyy-MM-dd, so hourLimit 88 and daysInPeriod 30 give
        /// "employeereport/accumulatedhours/yyyy-MM-dd/88/30". There is no try/catch here, so any
        /// exception reaches the caller.
        /// </summary>
        public async Task<ResultMessage<IEnumerable<AccumulatedHoursRecord>>> GetAccumulatedHoursAsync(DateTime asOfDate, int hourLimit, int daysInPeriod)
            => await webapi.GetExpectResultMessageAsync<IEnumerable<AccumulatedHoursRecord>>($"{path}/accumulatedhours/{asOfDate:yyyy-MM-dd}/{hourLimit}/{daysInPeriod}", serializationMethod: SerializationMethod.Binary, timeoutSeconds: 30);
   }
}
