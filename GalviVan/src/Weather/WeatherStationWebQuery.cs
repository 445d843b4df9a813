/*
 * Reads weather station data from the web API by building relative paths under the weatherstations
 * path and passing them to the client's typed GET.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Weather;

namespace GalviVan.Weather
{
    /// <summary>Provides access to the cloudbased Weather API </summary>
    public class WeatherStationWebQuery : IWeatherStationQuery
    {
        #region FIELDS
        const string path = "weatherstations";

        readonly YummyWebApiClient webapi;
        #endregion FIELDS

        public WeatherStationWebQuery(YummyWebApiClient api)
        {
            webapi = api;
        }

        /// <summary>Returns all weather stations</summary>
        public async Task<IEnumerable<WeatherStation>> GetAllAsync()
        {
            return await webapi.GetAsync<IEnumerable<WeatherStation>>($"{path}");
        }

        /// <summary>
        /// Appends the id to the path but still reads the reply as a collection of stations.
        /// </summary>
        public async Task<IEnumerable<WeatherStation>> GetStationAsync(int id)
        {
            return await webapi.GetAsync<IEnumerable<WeatherStation>>($"{path}/{id}");
        }
    }
}
