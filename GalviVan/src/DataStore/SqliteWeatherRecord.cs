/*
 * Converts weather readings between WeatherRecord and a flat class with one settable property per
 * reading, for storage. Each conversion copies the values straight across, for a single record or
 * a sequence, so a null reading stays null in either direction.
 */
using System;
using System.Collections.Generic;
using Yummy.Weather;

namespace GalviVan.DataStore
{
    public class SqliteWeatherRecord
    {
        public int StationId { get; set; }

        public DateTime Timestamp { get; set; }

        public double? OutdoorTemperature { get; set; }

        public double? OutdoorHumidity { get; set; }

        public double? DewPoint { get; set; }

        public double? HeatIndex { get; set; }

        public double? WindChill { get; set; }

        public double? BarometricPressure { get; set; }

        public double? Rain { get; set; }

        public double? WindSpeed { get; set; }

        public double? WindAverage { get; set; }

        public double? PeakWind { get; set; }

        public double? WindDirection { get; set; }

        public double? IndoorTemperature { get; set; }

        public double? IndoorHumidity { get; set; }

        /// <summary>
        /// Copies every property by name. A null record throws NullReferenceException.
        /// </summary>
        public static SqliteWeatherRecord FromWeatherRecord(WeatherRecord record)
        {
            return new SqliteWeatherRecord
            {
                StationId = record.StationId,
                Timestamp = record.Timestamp,
                OutdoorTemperature = record.OutdoorTemperature,
                OutdoorHumidity = record.OutdoorHumidity,
                DewPoint = record.DewPoint,
                HeatIndex = record.HeatIndex,
                WindChill = record.WindChill,
                BarometricPressure = record.BarometricPressure,
                Rain = record.Rain,
                WindSpeed = record.WindSpeed,
                WindAverage = record.WindAverage,
                PeakWind = record.PeakWind,
                WindDirection = record.WindDirection,
                IndoorTemperature = record.IndoorTemperature,
                IndoorHumidity = record.IndoorHumidity
            };
        }

        /// <summary>
        /// The arguments are positional and most of them share the type double?. Their order must
        /// match the WeatherRecord constructor's parameter order exactly, because a swapped pair
        /// would still compile and silently exchange two readings.
        /// </summary>
        public static WeatherRecord ToWeatherRecord(SqliteWeatherRecord record)
        {
            return new WeatherRecord(
                record.StationId,
                record.Timestamp,
                record.OutdoorTemperature,
                record.OutdoorHumidity,
                record.DewPoint,
                record.HeatIndex,
                record.WindChill,
                record.BarometricPressure,
                record.Rain,
                record.WindSpeed,
                record.WindAverage,
                record.PeakWind,
                record.WindDirection,
                record.IndoorTemperature,
                record.IndoorHumidity);
        }
        /// <summary>
        /// Repeats the mapping from FromWeatherRecord inline rather than calling it, so a property
        /// added to one must be added to both. The list is built fully during the call, so the
        /// source is enumerated once.
        /// </summary>
        public static IEnumerable<SqliteWeatherRecord> FromMany(IEnumerable<WeatherRecord> records)
        {
            var result = new List<SqliteWeatherRecord>();

            foreach (var record in records)
            {
                result.Add(
                    new SqliteWeatherRecord
                    {
                        StationId = record.StationId,
                        Timestamp = record.Timestamp,
                        OutdoorTemperature = record.OutdoorTemperature,
                        OutdoorHumidity = record.OutdoorHumidity,
                        DewPoint = record.DewPoint,
                        HeatIndex = record.HeatIndex,
                        WindChill = record.WindChill,
                        BarometricPressure = record.BarometricPressure,
                        Rain = record.Rain,
                        WindSpeed = record.WindSpeed,
                        WindAverage = record.WindAverage,
                        PeakWind = record.PeakWind,
                        WindDirection = record.WindDirection,
                        IndoorTemperature = record.IndoorTemperature,
                        IndoorHumidity = record.IndoorHumidity
                    });
            }

            return result;
        }

        /// <summary>
        /// Makes the same positional constructor call as ToWeatherRecord, so the argument order
        /// must stay identical in both places. The list is built fully during the call.
        /// </summary>
        public static IEnumerable<WeatherRecord> ToMany(IEnumerable<SqliteWeatherRecord> records)
        {
            var result = new List<WeatherRecord>();

            foreach (var record in records)
            {
                result.Add(new WeatherRecord(
                    record.StationId,
                    record.Timestamp,
                    record.OutdoorTemperature,
                    record.OutdoorHumidity,
                    record.DewPoint,
                    record.HeatIndex,
                    record.WindChill,
                    record.BarometricPressure,
                    record.Rain,
                    record.WindSpeed,
                    record.WindAverage,
                    record.PeakWind,
                    record.WindDirection,
                    record.IndoorTemperature,
                    record.IndoorHumidity));
            }

            return result;
        }
    }
}
