/*
 * Weather record reads for an hour, day, week, month, season, after a date, or all records, plus a
 * separate query for weather stations.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Sync;

namespace Yummy.Weather
{
    public interface IWeatherQuery
    {
        Task<IEnumerable<WeatherRecord>> GetAllAsync();
        Task<IEnumerable<WeatherRecord>> GetAllAfterAsync(DateTime date);
    
        Task<IEnumerable<WeatherRecord>> GetHourAsync(DateTime day, int hour);
        Task<IEnumerable<WeatherRecord>> GetDayAsync(DateTime day);
        /// <summary>
        /// The argument order differs between these two: GetWeekAsync takes the week and then the
        /// year, while GetMonthAsync takes the year and then the month.
        /// </summary>
        Task<IEnumerable<WeatherRecord>> GetWeekAsync(int week, int year);
        Task<IEnumerable<WeatherRecord>> GetMonthAsync(int year,int month);
        Task<IEnumerable<WeatherRecord>> GetSeasonAsync(int seasonYear);
    }

    public interface IWeatherStationQuery
    {
        Task<IEnumerable<WeatherStation>> GetAllAsync();
        /// <summary>
        /// Returns a collection even though it takes a single station id.
        /// </summary>
        Task<IEnumerable<WeatherStation>> GetStationAsync(int stationId);
    }
}
