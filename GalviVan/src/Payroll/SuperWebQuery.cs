/*
 * Builds relative URLs for payroll super requests and sends them through the shared
 * YummyWebApiClient, passing 30 as the timeout argument. Contractor super records come back
 * wrapped in a ResultMessage, and the caller must check it. The default fund lookup never hands a
 * failed or null response back to the caller, and returns a fixed fund in its place.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Payroll;
using System.Reactive;
using Yummy.Types;

namespace GalviVan.Payroll
{
	public class SuperWebQuery : ISuperQuery
	{
		YummyWebApiClient webApi;

		private const string payrollpath = "payroll";
		private const string superpath = "super";

        public SuperWebQuery(YummyWebApiClient webApi)
        {
            this.webApi = webApi;
        }

        public async Task<ResultMessage<IEnumerable<EmployeeSuperRecord>>> GetContractorSuperAsync(DateTime periodStart, DateTime periodEnd, int contractorId)
        {
            // The time of day is dropped and both dates are written as yyyy-MM-dd, giving
            // payroll/superp/{start}/{end}/{contractorId}.
            var url = $"{payrollpath}/superp/{periodStart.Date.ToString("yyyy-MM-dd")}/{periodEnd.Date.ToString("yyyy-MM-dd")}/{contractorId}";

            return await webApi.GetExpectResultMessageAsync<IEnumerable<EmployeeSuperRecord>>(url, Yummy.Serialisation.SerializationMethod.Json, 30);
        }

        public Task<IEnumerable<SuperFund>> GetSuperFunds()
        {
            throw new NotSupportedException();
        }


		public async Task<SuperFund> GetDefaultSuperFund(int? contractorId = null)
		{
			// A null contractorId interpolates as an empty string, so the URL then ends in
			// "defaultfund/".
			var url = $"{superpath}/defaultfund/{contractorId}";

			var resp = await webApi.GetResultMessageAsync<SuperFund>(url, Yummy.Serialisation.SerializationMethod.Message, 30);

			// Returns a fixed fund instead of null whenever the request fails or yields no result.
			if (resp.FailedOrNull)
			{
				return SuperFund.Create("Sunsuper", "98503137921001");
			}

			return resp.Result;
		}
	}
}
