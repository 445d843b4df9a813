/*
 * Serves weather records from an in-memory store, either raw or rolled up into one record per
 * station per hour or per day, and relays the status of the syncer that fills that store. Every
 * read takes the same async lock, pulls matching records from the store and sorts them by
 * timestamp. The day, week, month and season views then group the records and build a new
 * WeatherRecord per group, with averaged readings, the highest peak wind and a rain amount taken
 * from the difference between cumulative rain readings. Status changes flow from the syncer's
 * observable through StatusChanged into the SyncroStatus setter, which republishes them. Clearing,
 * initialising and resetting the store are handed straight to the syncer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Yummy.Sync;
using Yummy.Types;
using Yummy.Weather;

namespace GalviVan.Weather
{
	public class WeatherLocalQuery : IWeatherLocalQuery
	{
		private const string weatherPath = "weather";
		private readonly MemoryWeatherStore memstore;
		private readonly ISyncSlaveMemstore syncer;

		/// <summary>
		/// Month the season begins in, handed to the store with the season year so that it can pick
		/// the records for GetSeasonAsync.
		/// </summary>
		private readonly int seasonStartMonth;


		private object memlock = new();

		private System.Threading.Tasks.Task executingInit;

		private System.Threading.Tasks.Task<ResultMessage<object>> executingChanges;

		/// <summary>
		/// Serialises all the read methods, so only one query at a time reads the store and builds
		/// its result list. The lock is held until ToList finishes, so the returned list is
		/// complete before another query starts.
		/// </summary>
		private readonly AsyncLock mutex = new();

		private bool begun = false;

		private SyncerStatus syncroStatus = SyncerStatus.NotGood;
		/// <summary>
		/// The setter both stores the value and pushes it to statusChangedSubject, so every
		/// assignment reaches subscribers even when the value has not changed.
		/// </summary>
		public SyncerStatus SyncroStatus
		{
			get => syncroStatus;
			private set
			{
				syncroStatus = value;
				statusChangedSubject.OnNext(value);
			}
		}

		// ReactiveSubject to notify UI when SyncStatus changes
		private readonly Subject<SyncerStatus> statusChangedSubject = new();
		/// <summary>
		/// The Subject does not replay values, so a subscriber joining late sees only later changes
		/// and must read SyncroStatus for the current one.
		/// </summary>
		public IObservable<SyncerStatus> SyncStatusChanged => statusChangedSubject.AsObservable();
		/// <summary>
		/// Holds the subscription to the syncer's status stream, which is made once in the
		/// constructor.
		/// </summary>
		private IDisposable syncStatusIDisposable;
		public WeatherLocalQuery(ISyncSlaveMemstore syncer, MemoryWeatherStore memoryWeatherStore, int seasonStartMonth)
		{
			this.syncer = syncer;
			this.memstore = memoryWeatherStore;
			this.seasonStartMonth = seasonStartMonth;
			// Field initialisers have already run at this point, so the subject exists if the
			// syncer emits during Subscribe.
			syncStatusIDisposable = syncer.SyncStatusChanged.Subscribe(StatusChanged);
		}

		/// <summary>
		/// Returns every record in the store, oldest first, as a new list built while the lock is
		/// held.
		/// </summary>
		public async Task<IEnumerable<WeatherRecord>> GetAllAsync()
		{
			using (await mutex.LockAsync())
				return memstore.GetAll().OrderBy(a => a.Timestamp).ToList();


		}

		public async Task<IEnumerable<WeatherRecord>> GetAllAfterAsync(DateTime date)
		{
			using (await mutex.LockAsync())
				return memstore.GetAllAfter(date).OrderBy(a=>a.Timestamp).ToList();
		}

		public async Task<IEnumerable<WeatherRecord>> GetHourAsync(DateTime day, int hour)
		{
			using (await mutex.LockAsync())
				return memstore.GetAllForHour(day, hour).OrderBy(a => a.Timestamp).ToList();
		}

		public async Task<IEnumerable<WeatherRecord>> GetDayAsync(DateTime day)
		{
			using (await mutex.LockAsync())
			{
				// The records for the day are sorted before grouping, so each hour's group keeps
				// them in time order.
				var vm = memstore.GetAllForDay(day).OrderBy(a => a.Timestamp).ToList();

				var averages = new List<WeatherRecord>();

				// Groups by station and hour of the day, giving at most 24 groups per station.
				// Each group has at least one record, so Average, Max, First and Last below always
				// have input.
				var groups = vm.GroupBy(u => new { u.StationId, u.Timestamp.Hour })
								.Select(grp => new
								{
									GroupID = grp.Key,
									recordsList = grp.ToList()
								})
								.ToList();

				foreach (var group in groups)
				{
					var stationId = group.GroupID.StationId;
					// The hour comes from the group key, and the date comes from the day argument
					// rather than from the records.
					var timestamp = new DateTime(day.Year, day.Month, day.Day, group.GroupID.Hour, 0, 0); // Same date as passed
					var averageOutdoorTemperature = group.recordsList.Average(a => a.OutdoorTemperature);
					var averageOutdoorHumidity = group.recordsList.Average(a => a.OutdoorHumidity);
					var averageDewPoint = group.recordsList.Average(a => a.DewPoint);
					var averageHeatIndex = group.recordsList.Average(a => a.HeatIndex);
					var averageWindChill = group.recordsList.Average(a => a.WindChill);
					var averageBarometricPressure = group.recordsList.Average(a => a.BarometricPressure);
					double? averageRain = 0;
					// Finds the same station's group for the following hour. For hour 23 no group
					// has hour 24, so the result is null and the first branch runs.
					var prev = groups.FirstOrDefault(a => a.GroupID.StationId == group.GroupID.StationId && a.GroupID.Hour == (group.GroupID.Hour + 1));
					// Rain is treated as a cumulative counter. If the next hour has no reading at
					// minute 0, the hour's rain is its last reading minus its first. For example,
					// readings of 1.2 at 10:05 and 1.5 at 10:55 give 0.3. A drop such as 5.0 to
					// 0.2 gives a negative difference, which is clamped to 0.
					if (prev == null || !prev.recordsList.Exists(a => a.Timestamp.Minute == 0))
					{
						var begin = group.recordsList.OrderBy(a => a.Timestamp).Last().Rain;
						var end = group.recordsList.OrderBy(a => a.Timestamp).First().Rain;
						averageRain = begin - end;
						if (averageRain < 0.0) averageRain = 0;
					}
					else
					{
						// If the next hour has a reading at minute 0, that reading marks the end
						// of this hour instead. For example, 1.8 at 11:00 minus 1.2 at 10:05 gives
						// 0.6. This branch has no clamp to zero.
						var zero = prev.recordsList.OrderBy(a => a.Timestamp).First(a => a.Timestamp.Minute == 0).Rain;
						var last = group.recordsList.OrderBy(a => a.Timestamp).First().Rain; ;
						averageRain = zero - last;
					}
					var averageWindSpeed = group.recordsList.Average(a => a.WindSpeed);
					var averageWindAverage = group.recordsList.Average(a => a.WindAverage);
					// Peak wind is the maximum over the group, while the other readings are
					// arithmetic means. Wind direction is also averaged as a plain number.
					var maxPeakWind = group.recordsList.Max(a => a.PeakWind);
					var averageWindDirection = group.recordsList.Average(a => a.WindDirection);
					var averageIndoorTemperature = group.recordsList.Average(a => a.IndoorTemperature);
					var averageIndoorHumidity = group.recordsList.Average(a => a.IndoorHumidity);

					averages.Add(new WeatherRecord(stationId, timestamp, averageOutdoorTemperature, averageOutdoorHumidity,
						averageDewPoint, averageHeatIndex, averageWindChill, averageBarometricPressure, averageRain, averageWindSpeed,
						averageWindAverage, maxPeakWind, averageWindDirection, averageIndoorTemperature, averageIndoorHumidity));


				}

				return averages.OrderBy(a => a.Timestamp).ToList();
			}
		}

		public async Task<IEnumerable<WeatherRecord>> GetWeekAsync(int week, int year)
		{
			using (await mutex.LockAsync())
			{
				var lst = memstore.GetAllForWeek(week, year).OrderBy(a => a.Timestamp).ToList();

				var averages = new List<WeatherRecord>();
				// Groups by station and calendar day. The year and month are in the key, so a week
				// that crosses into a new month or year keeps its days apart.
				var groups = lst.GroupBy(u => new { u.StationId, u.Timestamp.Year, u.Timestamp.Month, u.Timestamp.Day })
								.Select(grp => new
								{
									GroupID = grp.Key,
									recordsList = grp.ToList()
								})
								.ToList();

				foreach (var group in groups)
				{
					var stationId = group.GroupID.StationId;
					// The record's date uses each group's own year, month and day.
					var timestamp = new DateTime(group.GroupID.Year, group.GroupID.Month, group.GroupID.Day, 0, 0, 0); // Year from the group
					var averageOutdoorTemperature = group.recordsList.Average(a => a.OutdoorTemperature);
					var averageOutdoorHumidity = group.recordsList.Average(a => a.OutdoorHumidity);
					var averageDewPoint = group.recordsList.Average(a => a.DewPoint);
					var averageHeatIndex = group.recordsList.Average(a => a.HeatIndex);
					var averageWindChill = group.recordsList.Average(a => a.WindChill);
					var averageBarometricPressure = group.recordsList.Average(a => a.BarometricPressure);
					double? averageRain = 0;
					// Daily rain is the last cumulative reading of the day minus the first,
					// clamped to 0 when the counter has dropped.
					var maxRain = group.recordsList.OrderBy(a=>a.Timestamp).Last().Rain;
					var minRain = group.recordsList.OrderBy(a => a.Timestamp).First().Rain;
					averageRain = maxRain - minRain;
					if (averageRain < 0.0)
						averageRain = 0;
					var averageWindSpeed = group.recordsList.Average(a => a.WindSpeed);
					var averageWindAverage = group.recordsList.Average(a => a.WindAverage);
					var maxPeakWind = group.recordsList.Max(a => a.PeakWind);
					var averageWindDirection = group.recordsList.Average(a => a.WindDirection);
					var averageIndoorTemperature = group.recordsList.Average(a => a.IndoorTemperature);
					var averageIndoorHumidity = group.recordsList.Average(a => a.IndoorHumidity);

					averages.Add(new WeatherRecord(stationId, timestamp, averageOutdoorTemperature, averageOutdoorHumidity, averageDewPoint,
						averageHeatIndex, averageWindChill, averageBarometricPressure, averageRain, averageWindSpeed, averageWindAverage,
						maxPeakWind, averageWindDirection, averageIndoorTemperature, averageIndoorHumidity));
				}

				return averages.OrderBy(a => a.Timestamp).ToList();
			}
		}

		public async Task<IEnumerable<WeatherRecord>> GetMonthAsync(int year, int month) // Month with year
		{
			using (await mutex.LockAsync())
			{
				// The store is called with the month first and the year second, the reverse of
				// this method's parameter order.
				var lst = memstore.GetAllForMonth(month, year).OrderBy(a => a.Timestamp).ToList(); // Weather records for the specified month

				var averages = new List<WeatherRecord>();

				// Only the day of the month is in the key, so every record for a station on a
				// given day number falls into one group.
				var groups = lst.GroupBy(u => new { u.StationId, u.Timestamp.Day })
								.Select(grp => new
								{
									GroupID = grp.Key,
									recordsList = grp.ToList()
								})
								.ToList();

				foreach (var group in groups)
				{
					var stationId = group.GroupID.StationId;
					// The year comes from the argument, and the month comes from the group's first
					// record, which is its earliest because the list was sorted before grouping.
					var timestamp = new DateTime(year, group.recordsList.First().Timestamp.Month, group.GroupID.Day, 0, 0, 0); // Year as passed
					var averageOutdoorTemperature = group.recordsList.Average(a => a.OutdoorTemperature);
					var averageOutdoorHumidity = group.recordsList.Average(a => a.OutdoorHumidity);
					var averageDewPoint = group.recordsList.Average(a => a.DewPoint);
					var averageHeatIndex = group.recordsList.Average(a => a.HeatIndex);
					var averageWindChill = group.recordsList.Average(a => a.WindChill);
					var averageBarometricPressure = group.recordsList.Average(a => a.BarometricPressure);
					double? averageRain = 0;
					var maxRain = group.recordsList.OrderBy(a => a.Timestamp).Last().Rain;
					var minRain = group.recordsList.OrderBy(a => a.Timestamp).First().Rain;
					averageRain = maxRain - minRain;
					if (averageRain < 0.0)
						averageRain = 0;
					var averageWindSpeed = group.recordsList.Average(a => a.WindSpeed);
					var averageWindAverage = group.recordsList.Average(a => a.WindAverage);
					var maxPeakWind = group.recordsList.Max(a => a.PeakWind);
					var averageWindDirection = group.recordsList.Average(a => a.WindDirection);
					var averageIndoorTemperature = group.recordsList.Average(a => a.IndoorTemperature);
					var averageIndoorHumidity = group.recordsList.Average(a => a.IndoorHumidity);

					averages.Add(new WeatherRecord(stationId, timestamp, averageOutdoorTemperature, averageOutdoorHumidity, averageDewPoint, 
						averageHeatIndex, averageWindChill, averageBarometricPressure, averageRain, averageWindSpeed, averageWindAverage, 
						maxPeakWind, averageWindDirection, averageIndoorTemperature, averageIndoorHumidity));
				}

				return averages.OrderBy(a => a.Timestamp).ToList();
			}
		}

		public async Task<IEnumerable<WeatherRecord>> GetSeasonAsync(int seasonYear)
		{
			using (await mutex.LockAsync())
			{
				// Which records belong to a season is decided by the store from the season year
				// and seasonStartMonth.
				var lst = memstore.GetAllForSeason(seasonYear, seasonStartMonth).OrderBy(a => a.Timestamp).ToList();
				var averages = new List<WeatherRecord>();

				// Year and month are in the key because a season can span two calendar years, so
				// the same day number in different months stays separate.
				var groups = lst.GroupBy(u => new { u.StationId, u.Timestamp.Year, u.Timestamp.Month, u.Timestamp.Day })
								.Select(grp => new
								{
									GroupID = grp.Key,
									recordsList = grp.ToList()
								})
								.ToList();

				foreach (var group in groups)
				{
					var stationId = group.GroupID.StationId;
					// Each daily record's date is taken from the group itself, since a season may
					// cover more than one year.
					var timestamp = new DateTime(group.GroupID.Year, group.recordsList.First().Timestamp.Month, group.GroupID.Day, 0, 0, 0);
					var averageOutdoorTemperature = group.recordsList.Average(a => a.OutdoorTemperature);
					var averageOutdoorHumidity = group.recordsList.Average(a => a.OutdoorHumidity);
					var averageDewPoint = group.recordsList.Average(a => a.DewPoint);
					var averageHeatIndex = group.recordsList.Average(a => a.HeatIndex);
					var averageWindChill = group.recordsList.Average(a => a.WindChill);
					var averageBarometricPressure = group.recordsList.Average(a => a.BarometricPressure);
					double? averageRain = 0;
					// Daily rain is worked out as in the week and month views: the last cumulative
					// reading minus the first, clamped to 0.
					var maxRain = group.recordsList.OrderBy(a => a.Timestamp).Last().Rain;
					var minRain = group.recordsList.OrderBy(a => a.Timestamp).First().Rain;
					averageRain = maxRain - minRain;
					if (averageRain < 0.0)
						averageRain = 0;
					var averageWindSpeed = group.recordsList.Average(a => a.WindSpeed);
					var averageWindAverage = group.recordsList.Average(a => a.WindAverage);
					var maxPeakWind = group.recordsList.Max(a => a.PeakWind);
					var averageWindDirection = group.recordsList.Average(a => a.WindDirection);
					var averageIndoorTemperature = group.recordsList.Average(a => a.IndoorTemperature);
					var averageIndoorHumidity = group.recordsList.Average(a => a.IndoorHumidity);

					averages.Add(new WeatherRecord(stationId, timestamp, averageOutdoorTemperature, averageOutdoorHumidity, averageDewPoint,
						averageHeatIndex, averageWindChill, averageBarometricPressure, averageRain, averageWindSpeed, averageWindAverage,
						maxPeakWind, averageWindDirection, averageIndoorTemperature, averageIndoorHumidity));
				}

				return averages.OrderBy(a => a.Timestamp).ToList();
			}
		}

		/// <summary>
		/// The maintenance calls below do not take the mutex and return the syncer's result
		/// unchanged.
		/// </summary>
		public async Task<ResultMessage> ClearMemoryStore()
		{
			return await syncer.ClearMemstore();
		}

		public async Task<ResultMessage> InitMemoryStore()
		{
			return await syncer.InitMemstore();
		}

		public async Task<ResultMessage> HardReset()
		{
			return await syncer.HardReset();
		}

		/// <summary>
		/// Runs for each status the syncer emits. It sends the status through the property setter,
		/// which republishes it on SyncStatusChanged.
		/// </summary>
		void StatusChanged(SyncerStatus status)
		{
			this.SyncroStatus = status;
		}



	}
}
