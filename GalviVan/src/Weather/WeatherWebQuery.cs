/*
 * Fetches weather records from the web API. Each method encodes its arguments as path segments
 * under weather and reads the reply as a collection of records.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Weather;

namespace GalviVan.Weather
{
    /// <summary>Provides access to the cloudbased Weather API </summary>
    public class WeatherWebQuery : IWeatherQuery
    {
        #region FIELDS
        const string path = "weather";

        readonly YummyWebApiClient webapi;
        #endregion FIELDS

        public WeatherWebQuery(YummyWebApiClient api)
        {
            webapi = api;
        }

        #region IWeatherQuery Members
        /// <summary>Returns all weather records (<para>not recommended</para>)?</summary>
        public async Task<IEnumerable<WeatherRecord>> GetAllAsync()
        {
            return await webapi.GetAsync<IEnumerable<WeatherRecord>>($"{path}/allrecords");
        }

        public async Task<IEnumerable<WeatherRecord>> GetAllAfterAsync(DateTime date)
        {
            // The round-trip "o" format keeps fractional seconds, and for UTC or local values the
            // offset, in the path segment.
            return await webapi.GetAsync<IEnumerable<WeatherRecord>>($"{path}/allafter/{date.ToString("o")}");
        }

        /// <summary>Returns all weather records for specific day hour</summary>
        public async Task<IEnumerable<WeatherRecord>> GetHourAsync(DateTime day, int hour)
        {
            // Unlike the other date methods this uses a fixed format with no fractions or offset,
            // and the hour is sent as a separate segment.
            return await webapi.GetAsync<IEnumerable<WeatherRecord>>($"{path}/allforhour/{day.ToString("yyyy-MM-ddTHH:mm:ss")}/{hour}");
        }

        public async Task<IEnumerable<WeatherRecord>> GetDayAsync(DateTime day)
        {
            return await webapi.GetAsync<IEnumerable<WeatherRecord>>($"{path}/allforday/{day.ToString("o")}");
        }

        /// <summary>
        /// Week comes before year in the path, while the month query puts year first.
        /// </summary>
        public async Task<IEnumerable<WeatherRecord>> GetWeekAsync(int week, int year)
        {
            return await webapi.GetAsync<IEnumerable<WeatherRecord>>($"{path}/allforweek/{week}/{year}");
        }

        public async Task<IEnumerable<WeatherRecord>> GetMonthAsync(int year, int month)
        {
            return await webapi.GetAsync<IEnumerable<WeatherRecord>>($"{path}/allformonth/{year}/{month}");
        }

        public async Task<IEnumerable<WeatherRecord>> GetSeasonAsync(int seasonYear)
        {
            return await webapi.GetAsync<IEnumerable<WeatherRecord>>($"{path}/allforseason/{seasonYear}");
        }
        #endregion
    }
}
