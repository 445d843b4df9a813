/*
 * Fetches pick sequences and the ids of deleted sequences from the web API under the
 * "picksequence" route. Each method builds its request path from its time arguments, formatted to
 * the millisecond. Every call asks for binary serialisation and passes the same 30 argument. A
 * thrown exception is logged and returned as a failed ResultMessage, so callers check the result
 * rather than catch.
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

namespace GalviVan.Picking;

public class PickSequenceWebQuery : IRegularQuery<PickSequence, Guid>, ITimeframeQuery<PickSequence>
{
	/// <summary>
	/// Route prefix shared by all four requests.
	/// </summary>
	private const string path = "picksequence";
	private readonly YummyWebApiClient webapi;
	private readonly ILoggerFacade logger;

	public PickSequenceWebQuery(YummyWebApiClient apiClient, ILoggerFacade logger)
	{
		webapi = apiClient;
		this.logger = logger;
	}

	public async Task<ResultMessage<IEnumerable<Guid>>> GetDeletedAsync(DateTimeOffset sinceModifiedTime)
	{
		try
		{
			// The DateTimeOffset format prints only its own clock time, so the offset follows as
			// its own hours segment; an offset of +05:30 becomes "5.5".
			return await webapi.GetExpectResultMessageAsync<IEnumerable<Guid>>($"{path}/deleted/{sinceModifiedTime:yyyy-MM-ddTHH:mm:ss.fff}/{sinceModifiedTime.Offset.TotalHours}", SerializationMethod.Binary, 30);
		}
		catch(Exception ex)
		{
			// Errors are logged here and not rethrown.
			logger.Error(ex);
			return ResultMessage<IEnumerable<Guid>>.Fail(ex.Message);
		}
	}

	public async Task<ResultMessage<IEnumerable<PickSequence>>> GetPeriodAsync(DateTime start, DateTime end)
	{
		try
		{
			// Both DateTime bounds are sent as plain clock times with no offset segment.
			return await webapi.GetExpectResultMessageAsync<IEnumerable<PickSequence>>($"{path}/period/{start:yyyy-MM-ddTHH:mm:ss.fff}/{end:yyyy-MM-ddTHH:mm:ss.fff}", SerializationMethod.Binary, 30);
		}
		catch(Exception ex)
		{
			logger.Error(ex);
			return ResultMessage<IEnumerable<PickSequence>>.Fail(ex.Message);
		}
	}

	public async Task<ResultMessage<IEnumerable<PickSequence>>> PullChangesAsync(DateTimeOffset sinceModifiedTime, DateTimeOffset windowStart)
	{
		try
		{
			// Both timestamps carry their own offset segment, giving four path segments after
			// "pullchanges".
			return await webapi.GetExpectResultMessageAsync<IEnumerable<PickSequence>>($"{path}/pullchanges/{sinceModifiedTime:yyyy-MM-ddTHH:mm:ss.fff}/{sinceModifiedTime.Offset.TotalHours}/{windowStart:yyyy-MM-ddTHH:mm:ss.fff}/{windowStart.Offset.TotalHours}", SerializationMethod.Binary, 30);
		}
		catch(Exception ex)
		{
			logger.Error(ex);
			return ResultMessage<IEnumerable<PickSequence>>.Fail(ex.Message);
		}
	}

	public async Task<ResultMessage<IEnumerable<PickSequence>>> PullSinceAsync(DateTimeOffset since)
	{
		try
		{
			// Unlike the deleted and pullchanges routes, no offset segment is sent, so the server
			// receives only the clock time of since.
			return await webapi.GetExpectResultMessageAsync<IEnumerable<PickSequence>>($"{path}/since/{since:yyyy-MM-ddTHH:mm:ss.fff}", SerializationMethod.Binary, 30);
		}
		catch (Exception ex)
		{
			logger.Error(ex);
			return ResultMessage<IEnumerable<PickSequence>>.Fail(ex.Message);
		}
	}
}
