/*
 * Keeps weather records in one in-process list and answers lookups by station, exact timestamp,
 * hour, day, ISO week, calendar month and season. TryAdd, TryAddRange and Merge skip any record
 * whose station id and timestamp pair is already stored, while ReplaceAll loads a list without
 * that check. GetAll and the single-record Get return results straight away; the other queries
 * return deferred LINQ sequences over the live list, so they are evaluated only when enumerated
 * and see changes made after the call.
 */
using Yummy.Types;
using Yummy.Weather;

namespace GalviVan.Weather
{
    public class MemoryWeatherStore
    {
        /// <summary>
        /// Kept in insertion order; the adding and deleting methods treat station id plus timestamp
        /// as a record's identity.
        /// </summary>
        private readonly List<WeatherRecord> allRecords;

        public MemoryWeatherStore()
        {
            allRecords = [];
        }

        public IEnumerable<WeatherRecord> GetAll()
        {
            // Copies to an array so a caller can enumerate while the store is being changed.
            return allRecords.ToArray();
        }

        public IEnumerable<WeatherRecord> Get(DateTime timestamp)
        {
            return allRecords.Where(a => a.Timestamp == timestamp);
        }

        public IEnumerable<WeatherRecord> Get(int stationId)
        {
            return allRecords.Where(a => a.StationId == stationId);
        }

        public WeatherRecord? Get(int stationId, DateTime timestamp)
        {
            return allRecords.FirstOrDefault(a => a.StationId == stationId && a.Timestamp == timestamp);
        }

        public IEnumerable<WeatherRecord> GetAllAfter(DateTime dateTime)
        {
            // Inclusive: a record stamped exactly at dateTime is returned.
            return allRecords.Where(a => a.Timestamp >= dateTime);
        }

        public IEnumerable<WeatherRecord> GetAllForHour(DateTime day, int hour)
        {
            // Matches by calendar date and hour only, so hour 14 takes every record from 14:00:00
            // up to but not including 15:00 on that date, whatever the time of day in day.
            return allRecords.Where(a => a.Timestamp.Date == day.Date && a.Timestamp.Hour == hour);
        }

        public IEnumerable<WeatherRecord> GetAllForDay(DateTime day)
        {
            return allRecords.Where(a => a.Timestamp.Date == day.Date);
        }

        /// <summary>
        /// ISO 8601 weeks. The year is the ISO week-numbering year, so days near New Year are
        /// matched to the week they belong to. For example, 2021-01-01 is in week 53 of 2020.
        /// </summary>
        public IEnumerable<WeatherRecord> GetAllForWeek(int week, int year)
        {
            return allRecords.Where(a => System.Globalization.ISOWeek.GetYear(a.Timestamp) == year
            && System.Globalization.ISOWeek.GetWeekOfYear(a.Timestamp) == week);
        }

        public IEnumerable<WeatherRecord> GetAllForMonth(int month, int year)
        {
            return allRecords.Where(a => a.Timestamp.Year == year && a.Timestamp.Month == month);
        }

        public IEnumerable<WeatherRecord> GetAllForSeason(int seasonYear, int startMonth)
        {
            var currentSeason = new YummySeason(new YummyYear(seasonYear), startMonth);
            var start = currentSeason.SeasonStartDate;
            // If the season for seasonYear has not started yet by the local clock, the season one
            // year earlier is used instead.
            if (start > DateTime.Now)
            {
                currentSeason = new YummySeason(new YummyYear(seasonYear - 1), startMonth);
                start = currentSeason.SeasonStartDate;
            }
            var next = currentSeason.GetNextSeason();
            var end = next.SeasonStartDate;
            // Start is compared with the record's date and end with its full timestamp, so the
            // range runs from the start date up to but not including the next season's start.
            return allRecords.Where(a => a.Timestamp.Date >= start && a.Timestamp < end);
        }

        public bool TryAdd(WeatherRecord record)
        {
            foreach (var wr in allRecords)
            {
                if (wr.StationId == record.StationId && wr.Timestamp == record.Timestamp)
                {
                    return false;
                }
            }
            allRecords.Add(record);
            return true;

        }

        public void TryAddRange(IEnumerable<WeatherRecord> incomingRecords)
        {
            foreach (var wr in incomingRecords)
            {
                var unique = true;
                // Records added earlier in this same loop are already in allRecords, so duplicates
                // inside incomingRecords are dropped as well as ones already stored.
                foreach (var wre in allRecords)
                {
                    if (wr.Timestamp == wre.Timestamp && wr.StationId == wre.StationId)
                    {
                        unique = false;
                        break;
                    }
                }
                if (unique) allRecords.Add(wr);
            }
        }

        public void Merge(IEnumerable<WeatherRecord> incoming)
        {
            // Snapshots the input once, so it is not enumerated again while TryAdd grows the list.
            var wrArray = incoming.ToArray();
            for (int i = 0; i < wrArray.Length; i++) TryAdd(wrArray[i]);
        }

        public void ReplaceAll(IEnumerable<WeatherRecord> newRecords)
        {
            allRecords.Clear();
            allRecords.AddRange(newRecords);
        }

        public void DeleteMany(IEnumerable<WeatherRecord> recordsToDelete)
        {
            foreach (var wr in recordsToDelete)
            {
                // For each incoming item, only the first stored record with the same station and
                // timestamp is removed; items with no match are ignored.
                var one = allRecords.FindIndex(a => a.Timestamp == wr.Timestamp && a.StationId == wr.StationId);
                if (one != -1)
                {
                    allRecords.RemoveAt(one);
                }
            }
        }

        public void ClearAll()
        {
            allRecords.Clear();
        }
    }
}
