/*
 * Reads divisions from the web API's "division" path with JsonCustom serialisation, either as a
 * plain list or wrapped in a ResultMessage for syncing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.List;
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Lists
{
    public class DivisionWebQuery(YummyWebApiClient webApi) : IBasicSyncQuery<Division>, IDivisionQuery
    {
        private readonly YummyWebApiClient webApi = webApi;
        private readonly string path = "division";
        public async Task<IEnumerable<Division>> GetAllAsync()
        {
            return await webApi.GetAsync<IEnumerable<Division>>(path,SerializationMethod.JsonCustom);
        }

        public async Task<Division> GetAsync(string key)
        {
            // Fetches the full list and returns the first division whose DivisionCode equals key;
            // a code that matches nothing makes First throw.
            return (await GetAllAsync()).First(a => a.DivisionCode == key);
        }

        public async Task<ResultMessage<IEnumerable<Division>>> PullAllAsync()
        {
            return await webApi.GetResultMessageAsync<IEnumerable<Division>>(path,SerializationMethod.JsonCustom);
        }
    }
}
