/*
 * Fetches the full set of client unit pay rates from the web API in one call, for the syncer to
 * use as its source.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviVan.DataStore;
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;
using Yummy.Performance;

namespace GalviVan.Performance
{
    public class ClientUnitPayRateWebQuery : IBasicSyncQuery<ClientUnitPayRate>
    {
        const string path = "performance";

        readonly YummyWebApiClient webapi;
        public ClientUnitPayRateWebQuery(YummyWebApiClient api)
        {
            this.webapi = api;
        }

        public async Task<ResultMessage<IEnumerable<ClientUnitPayRate>>> PullAllAsync()
        {
            // Requests performance/clientunitpayrates in MessagePack; success or failure comes
            // back inside the result message for the caller to check.
            return await webapi.GetResultMessageAsync<IEnumerable<ClientUnitPayRate>>($"{path}/clientunitpayrates", SerializationMethod.MsgPack, 30);
        }
    }
}
