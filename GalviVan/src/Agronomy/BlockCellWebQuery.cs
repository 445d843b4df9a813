/*
 * Fetches block cells and deleted cell ids from the web API under the block/cell route, expecting
 * MessagePack replies. Each method formats its times to the millisecond as URL path segments and
 * awaits a single GET. Any thrown exception is logged and turned into a failed ResultMessage
 * carrying the exception message, so callers receive a result object rather than an exception.
 */
using Yummy.Agronomy;
using Yummy.Logging;
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Agronomy;

public class BlockCellWebQuery : IRegularQuery<BlockCell, int>, ITimeframeQuery<BlockCell>
{
    private readonly YummyWebApiClient webapi;
    private const string path = "block/cell";
    private readonly ILoggerFacade logger;

    public BlockCellWebQuery(YummyWebApiClient apiClient, ILoggerFacade logger)
    {
        this.webapi = apiClient;
        this.logger = logger;
    }    

    /// <summary>
    /// The DateTimeOffset routes send the clock time followed by a separate segment holding the
    /// offset in hours. For example, an offset of +10:00 adds a trailing segment of 10, so the
    /// instant can be recovered from the two segments together.
    /// </summary>
    public async Task<ResultMessage<IEnumerable<int>>> GetDeletedAsync(DateTimeOffset sinceModifiedTime)
    {
        try
        {
            return await webapi.GetExpectResultMessageAsync<IEnumerable<int>>($"{path}/deleted/{sinceModifiedTime:yyyy-MM-ddTHH:mm:ss.fff}/{sinceModifiedTime.Offset.TotalHours}", SerializationMethod.MessagePack);
        } catch(Exception ex)
        {
            logger.Error(ex);
            return ResultMessage<IEnumerable<int>>.Fail(ex.Message);
        }
    }
    /// <summary>
    /// Start and end are sent as bare clock times with no offset segment, unlike the DateTimeOffset
    /// methods. Their meaning therefore rests on the kind of DateTime the caller passes in.
    /// </summary>
    public async Task<ResultMessage<IEnumerable<BlockCell>>> GetPeriodAsync(DateTime start, DateTime end)
    {
        try
        {

            return await webapi.GetExpectResultMessageAsync<IEnumerable<BlockCell>>($"{path}/period/{start:yyyy-MM-ddTHH:mm:ss.fff}/{end:yyyy-MM-ddTHH:mm:ss.fff}", SerializationMethod.MessagePack);
        }
        catch (Exception ex)
        {
            logger.Error(ex);
            return ResultMessage<IEnumerable<BlockCell>>.Fail(ex.Message);
        }
    }
    public async Task<ResultMessage<IEnumerable<BlockCell>>> PullChangesAsync(DateTimeOffset sinceModifiedTime, DateTimeOffset windowStart)
    {
        try
        {
            return await webapi.GetExpectResultMessageAsync<IEnumerable<BlockCell>>($"{path}/pullchanges/{sinceModifiedTime:yyyy-MM-ddTHH:mm:ss.fff}/{sinceModifiedTime.Offset.TotalHours}/{windowStart:yyyy-MM-ddTHH:mm:ss.fff}/{windowStart.Offset.TotalHours}", SerializationMethod.MessagePack);
        } catch(Exception ex)
        {
            logger.Error(ex);
            return ResultMessage<IEnumerable<BlockCell>>.Fail(ex.Message);
        }
    }
    
    public async Task<ResultMessage<IEnumerable<BlockCell>>> PullSinceAsync(DateTimeOffset since)
    {
        try
        {
            return await webapi.GetExpectResultMessageAsync<IEnumerable<BlockCell>>($"{path}/since/{since:yyyy-MM-ddTHH:mm:ss.fff}", SerializationMethod.MessagePack);
        }
        catch (Exception ex)
        {
            logger.Error(ex);
            return ResultMessage<IEnumerable<BlockCell>>.Fail(ex.Message);
        }
    }
}
