/*
 * Reads teams from the web API by date range or since a date, with dates to day precision only.
 * Neither method catches errors, so failures reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy;
using Yummy.Types;
using Yummy.Picking;
using Yummy.Sync;
using Yummy.Serialisation;
using Yummy.Logging;

namespace GalviVan.Picking
{
	public class TeamWebQuery : ITimeframeQuery<Team>
	{
		private const string pickingPath = "picking";
		private readonly YummyWebApiClient webapi;
		private readonly ILoggerFacade logger;

		public TeamWebQuery(YummyWebApiClient apiClient, ILoggerFacade logger)
		{
			webapi = apiClient;
			this.logger = logger;
		}

		public async Task<ResultMessage<IEnumerable<Team>>> GetPeriodAsync(DateTime start, DateTime end)
		{
			// The time of day is dropped, so start and end select whole days.
			return await webapi.GetExpectResultMessageAsync<IEnumerable<Team>>($"{pickingPath}/team/{start.ToString("yyyy-MM-dd")}/{end.ToString("yyyy-MM-dd")}", SerializationMethod.Binary, 30);
		}

		public async Task<ResultMessage<IEnumerable<Team>>> PullSinceAsync(DateTimeOffset since)
		{
			// Uses the same "picking/team/" route as GetPeriodAsync, but with a single date
			// segment.
			return await webapi.GetExpectResultMessageAsync<IEnumerable<Team>>($"picking/team/" + since.ToString("yyyy-MM-dd"), SerializationMethod.Binary, 30);
		}
	}
}
