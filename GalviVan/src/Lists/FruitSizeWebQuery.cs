/*
 * Reads fruit sizes from the web API's "fruitsize" path, as a plain list, as a single size looked
 * up by Id, or as a ResultMessage list for syncing.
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
    public class FruitSizeWebQuery : IFruitSizeQuery, IBasicQuery<FruitSize, string>, IBasicSyncQuery<FruitSize>
    {
        private const string path = "fruitsize";
        private readonly YummyWebApiClient webapi;

        public FruitSizeWebQuery(YummyWebApiClient api)
        {
            webapi = api;
        }

        public async Task<IEnumerable<FruitSize>> GetAllAsync()
        {
            return await webapi.GetAsync<IEnumerable<FruitSize>>($"{path}/");
        }

        public async Task<FruitSize> GetAsync(string key)
        {
            // Every lookup downloads the full list and returns the first size whose Id equals key;
            // when nothing matches, First throws.
            return (await GetAllAsync()).First(a => a.Id == key);
        }

        public async Task<ResultMessage<IEnumerable<FruitSize>>> PullAllAsync()
        {
            return await webapi.GetResultMessageAsync<IEnumerable<FruitSize>>(path,SerializationMethod.Linq_Expression);
        }
    }
}
