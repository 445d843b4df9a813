/*
 * Reads team picks from the web API under the "picking" route. Dates are sent to day precision
 * only. Unlike the other web queries, these methods do not catch errors, so failures reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy;
using Yummy.Types;
using Yummy.Picking;
using Yummy.Sync;
using Yummy.Serialisation;
using GalviVan.DataStore;
using Yummy.Logging;

namespace GalviVan.Picking
{
	public class TeamPickWebQuery : ISequenceQuery<TeamPick>, ITimeframeQuery<TeamPick>
	{
		private const string pickingPath = "picking";
		private readonly YummyWebApiClient webapi;
		private readonly ILoggerFacade logger;

		public TeamPickWebQuery(YummyWebApiClient apiClient, ILoggerFacade logger)
		{
			webapi = apiClient;
			this.logger = logger;
		}

		public async Task<ResultMessage<IEnumerable<TeamPick>>> GetPeriodAsync(DateTime start, DateTime end)
		{
			// The time of day is dropped, so start and end cover whole days.
			return await webapi.GetExpectResultMessageAsync<IEnumerable<TeamPick>>($"{pickingPath}/teampickperiod/{start.ToString("yyyy-MM-dd")}/{end.ToString("yyyy-MM-dd")}", SerializationMethod.Binary, 30);
		}

		public async Task<ResultMessage<IEnumerable<TeamPick>>> PullAfterAsync(int afterSequenceId, DateTime? since = null)
		{
			// With no since, the path ends at the sequence id, for example
			// "picking/teampickafter/42". With a since, "/yyyy-MM-dd" is appended.
			string pathSuffix = since.HasValue ? $"/{since.Value.ToString("yyyy-MM-dd")}" : String.Empty;
			return await webapi.GetExpectResultMessageAsync<IEnumerable<TeamPick>>($"{pickingPath}/teampickafter/{afterSequenceId}{pathSuffix}", SerializationMethod.Binary, 30);
		}

		public async Task<ResultMessage<IEnumerable<TeamPick>>> PullSinceAsync(DateTimeOffset since)
		{
			// The literal "picking/" matches pickingPath, and only the date part of since is sent.
			return await webapi.GetExpectResultMessageAsync<IEnumerable<TeamPick>>($"picking/teampicksince/" + since.ToString("yyyy-MM-dd"), SerializationMethod.Binary, 30);
		}
	}
}
