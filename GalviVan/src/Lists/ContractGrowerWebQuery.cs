/*
 * Pulls the full ContractGrower list from the web API's "contractgrower" path, so a sync consumer
 * can fetch it through IBasicSyncQuery.
 */
using Yummy.List;
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviVan.Lists
{
    public class ContractGrowerWebQuery : IBasicSyncQuery<ContractGrower>
    {
        private const string path = "contractgrower";
        private readonly YummyWebApiClient webapi;

        public ContractGrowerWebQuery(YummyWebApiClient api)
        {
            this.webapi = api;
        }

        public async Task<ResultMessage<IEnumerable<ContractGrower>>> PullAllAsync()
        {
            // The client's ResultMessage is returned as it comes back, without unwrapping, so
            // callers see the request's outcome together with the list.
            return await webapi.GetResultMessageAsync<IEnumerable<ContractGrower>>(path, SerializationMethod.Linq_Expression, 30); 
        }
    }
}
