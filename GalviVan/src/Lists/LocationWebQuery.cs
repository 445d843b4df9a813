/*
 * Reads locations from the web API's "location" path, including the ids of locations that are
 * active across a date range.
 */
using Yummy.Types;
using Yummy.List;
using Yummy.Serialisation;
using Yummy.Sync;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviVan.Lists
{
    public class LocationWebQuery : ILocationQuery, IBasicSyncQuery<Location>
    {
        private const string path = "location";
        private readonly YummyWebApiClient webapi;

        public LocationWebQuery(YummyWebApiClient api)
        {
            this.webapi = api;
        }

        public async Task<IEnumerable<int>> GetActiveAsync(DateTime startDate,DateTime endDate)
        {
            // Both dates are formatted as yyyy-MM-dd path segments, so any time-of-day part is
            // dropped before the request is sent.
            return await webapi.GetAsync<IEnumerable<int>>($"{path}/active/{startDate:yyyy-MM-dd}/{endDate:yyyy-MM-dd}");
        }

        public async Task<IEnumerable<Location>> GetAllAsync()
        {
            return  await webapi.GetAsync<IEnumerable<Location>>($"{path}/");
        }
        /// <summary>
        /// Because this is implemented explicitly, PullAllAsync can be reached only through an
        /// IBasicSyncQuery&lt;Location&gt; reference.
        /// </summary>
        async Task<ResultMessage<IEnumerable<Location>>> IBasicSyncQuery<Location>.PullAllAsync()
        {
            return await webapi.GetResultMessageAsync<IEnumerable<Location>>(path, SerializationMethod.Linq_Expression);
        }
    }
}
