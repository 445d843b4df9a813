/*
 * Reads cultivars directly from the web API's "cultivar/" path with JsonCustom serialisation,
 * either as a plain list or wrapped in a ResultMessage for syncing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.List;
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Lists
{
    public class CultivarWebQuery : ICultivarQuery, IBasicQuery<Cultivar,Guid>, IBasicSyncQuery<Cultivar>
    {
        private const string path = "cultivar";
        private readonly YummyWebApiClient webapi;

        public CultivarWebQuery(YummyWebApiClient api)
        {
            webapi = api;
        }

        public async Task<IEnumerable<Cultivar>> GetAllAsync()
        {
            return await webapi.GetAsync<IEnumerable<Cultivar>>($"{path}/",SerializationMethod.JsonCustom);
        }

        public async Task<Cultivar> GetAsync(Guid key)
        {
            // Downloads the whole list and returns the first cultivar whose CultivarGuid matches;
            // First throws InvalidOperationException when none matches.
            return (await GetAllAsync()).First(a => a.CultivarGuid == key);
        }

        public async Task<ResultMessage<IEnumerable<Cultivar>>> PullAllAsync()
        {
            return await webapi.GetResultMessageAsync<IEnumerable<Cultivar>>($"{path}/",SerializationMethod.JsonCustom);
        }
    }
}
