/*
 * Queries the web API under the "picktray" route for pick trays and the ids of deleted trays. Each
 * method turns its time arguments into path segments with millisecond precision, then asks for
 * binary serialisation with the same 30 argument. Every method catches any exception, logs it, and
 * returns a failed ResultMessage that carries the exception's message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Picking;
using Yummy.Sync;
using Yummy.Types;
using Yummy.Serialisation;
using Yummy.Logging;

namespace GalviVan.Picking
{
	public class PickTrayWebQuery : IRegularQuery<PickTray, Guid>, ITimeframeQuery<PickTray>
	{
		private const string path = "picktray";
		private readonly YummyWebApiClient webapi;
		private readonly ILoggerFacade logger;

		public PickTrayWebQuery(YummyWebApiClient apiClient, ILoggerFacade logger)
		{
			webapi = apiClient;
			this.logger = logger;
		}

		public async Task<ResultMessage<IEnumerable<Guid>>> GetDeletedAsync(DateTimeOffset sinceModifiedTime)
		{
			try
			{
				// The DateTimeOffset clock time is followed by Offset.TotalHours, so the server
				// can place the instant; an offset of -03:00 gives "-3".
				return await webapi.GetExpectResultMessageAsync<IEnumerable<Guid>>($"{path}/deleted/{sinceModifiedTime:yyyy-MM-ddTHH:mm:ss.fff}/{sinceModifiedTime.Offset.TotalHours}", SerializationMethod.Binary, 30);
			}
			catch(Exception ex)
			{
				logger.Error(ex);
				return ResultMessage<IEnumerable<Guid>>.Fail(ex.Message);
			}
		}

		public async Task<ResultMessage<IEnumerable<PickTray>>> GetPeriodAsync(DateTime start, DateTime end)
		{
			try
			{
				// Both DateTime bounds are sent without an offset segment.
				return await webapi.GetExpectResultMessageAsync<IEnumerable<PickTray>>($"{path}/period/{start:yyyy-MM-ddTHH:mm:ss.fff}/{end:yyyy-MM-ddTHH:mm:ss.fff}", SerializationMethod.Binary, 30);
			}
			catch(Exception ex)
			{
				logger.Error(ex);
				return ResultMessage<IEnumerable<PickTray>>.Fail(ex.Message);
			}
		}

		public async Task<ResultMessage<IEnumerable<PickTray>>> PullChangesAsync(DateTimeOffset sinceModifiedTime, DateTimeOffset windowStart)
		{
			try
			{
				// Each of the two timestamps is paired with its own offset segment.
				return await webapi.GetExpectResultMessageAsync<IEnumerable<PickTray>>($"{path}/pullchanges/{sinceModifiedTime:yyyy-MM-ddTHH:mm:ss.fff}/{sinceModifiedTime.Offset.TotalHours}/{windowStart:yyyy-MM-ddTHH:mm:ss.fff}/{windowStart.Offset.TotalHours}", SerializationMethod.Binary, 30);
			}
			catch(Exception ex)
			{
				logger.Error(ex);
				return ResultMessage<IEnumerable<PickTray>>.Fail(ex.Message);
			}
		}

		public async Task<ResultMessage<IEnumerable<PickTray>>> PullSinceAsync(DateTimeOffset since)
		{
			try
			{
				// Only the clock time of since is sent, with no offset segment.
				return await webapi.GetExpectResultMessageAsync<IEnumerable<PickTray>>($"{path}/since/{since:yyyy-MM-ddTHH:mm:ss.fff}", SerializationMethod.Binary, 30);
			}
			catch (Exception ex)
			{
				// A failure is reported through the result, not thrown.
				logger.Error(ex);
				return ResultMessage<IEnumerable<PickTray>>.Fail(ex.Message);
			}
		}
	}
}
