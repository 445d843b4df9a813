/*
 * Reads pallet data from the central web API. Each method sends one GET under the "pallet" route
 * and returns the body deserialized to its result type. There is no caching or error handling
 * here, so these calls return whatever the API client produces.
 */
using System.Threading.Tasks;
using Yummy.Central;
using Yummy.Packing;

namespace GalviVan.Packing
{
    public class CentralPalletWebQuery
    {
        /// <summary>
        /// Shared route prefix, so the URLs become pallet/preset,
        /// pallet/claimedunused/{username}/{stationName}, pallet/currentreservedrange and
        /// pallet/ismaxingout.
        /// </summary>
        private const string palletPath = "pallet";
        private readonly YummyWebApiClient webapi;

        public CentralPalletWebQuery(YummyWebApiClient api)
        {
            webapi = api;
        }

        public async Task<IEnumerable<PalletTrayPreset>> GetTrayPresetsAsync()
        {
            return await webapi.GetAsync<IEnumerable<PalletTrayPreset>>($"{palletPath}/preset");
        }

        public async Task<IEnumerable<int>> GetClaimedUnusedAsync(string orgCode, string username, string stationName)
        {
            return await webapi.GetAsync<IEnumerable<int>>($"{palletPath}/claimedunused/{username}/{stationName}");
        }

        public async Task<ReservedCentralNumberRange> GetCurrentReservedRangeAsync(string orgCode)
        {
            return await webapi.GetAsync<ReservedCentralNumberRange>($"{palletPath}/currentreservedrange");
        }

        public async Task<bool> IsCurrentRangeMaxingOutAsync(string orgCode)
        {
            return await webapi.GetAsync<bool>($"{palletPath}/ismaxingout");
        }
    }
}
