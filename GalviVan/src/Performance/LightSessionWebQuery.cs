/*
 * Fetches light session summaries from the web API for a date range. Employee sessions and
 * contractor sessions each have their own endpoint under the worksession path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Performance;
using Yummy.Types;

namespace GalviVan.Performance
{
    public class LightSessionWebQuery : ILightSessionQuery
    {
        const string path = "worksession";
        readonly YummyWebApiClient webapi;
        public LightSessionWebQuery(YummyWebApiClient api)
        {
            this.webapi = api;
        }

        public async Task<ResultMessage<IEnumerable<LightSession>>> GetSessionsAsync(DateTime startDate, DateTime endDate)
        {
            // Both bounds are sent as yyyy-MM-dd path segments, so any time of day on startDate or
            // endDate has no effect on the request.
            return await webapi.GetExpectResultMessageAsync<IEnumerable<LightSession>>($"{path}/lightsessions/{startDate.ToString("yyyy-MM-dd")}/{endDate.ToString("yyyy-MM-dd")}/");
        }

        public async Task<ResultMessage<IEnumerable<LightContractorSession>>> GetContractorSessionsAsync(DateTime startDate, DateTime endDate)
        {
            // Same range format as GetSessionsAsync, on the lightcontractorsessions endpoint.
            return await webapi.GetExpectResultMessageAsync<IEnumerable<LightContractorSession>>($"{path}/lightcontractorsessions/{startDate.ToString("yyyy-MM-dd")}/{endDate.ToString("yyyy-MM-dd")}/");
        }
    }
}
