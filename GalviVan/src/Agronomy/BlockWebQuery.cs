/*
 * Fetches blocks and deleted block ids from the web API under the block/block route, expecting
 * MessagePack replies. Every method builds a GET path with its times formatted to the millisecond
 * and awaits one request. Any exception is caught, logged and converted into a failed
 * ResultMessage, so callers only ever inspect a result.
 */
using Yummy.Agronomy;
using Yummy.Logging;
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Agronomy;

public class BlockWebQuery : IRegularQuery<Block, int>, ITimeframeQuery<Block>
{
    private readonly YummyWebApiClient webapi;
    private const string path = "block/block";
    private readonly ILoggerFacade logger;

    public BlockWebQuery(YummyWebApiClient apiClient, ILoggerFacade logger)
    {
        this.webapi = apiClient;
        this.logger = logger;
    }    

    /// <summary>
    /// The offset-aware routes carry the clock time and then Offset.TotalHours as its own segment.
    /// For example, +10:00 yields a trailing 10.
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
    /// Start and end carry no offset segment, unlike the DateTimeOffset methods, so they are read
    /// as whatever clock the caller's DateTime values use.
    /// </summary>
    public async Task<ResultMessage<IEnumerable<Block>>> GetPeriodAsync(DateTime start, DateTime end)
    {
        try
        {

            return await webapi.GetExpectResultMessageAsync<IEnumerable<Block>>($"{path}/period/{start:yyyy-MM-ddTHH:mm:ss.fff}/{end:yyyy-MM-ddTHH:mm:ss.fff}", SerializationMethod.MessagePack);
        }
        catch (Exception ex)
        {
            logger.Error(ex);
            return ResultMessage<IEnumerable<Block>>.Fail(ex.Message);
        }
    }
    public async Task<ResultMessage<IEnumerable<Block>>> PullChangesAsync(DateTimeOffset sinceModifiedTime, DateTimeOffset windowStart)
    {
        try
        {
            return await webapi.GetExpectResultMessageAsync<IEnumerable<Block>>($"{path}/pullchanges/{sinceModifiedTime:yyyy-MM-ddTHH:mm:ss.fff}/{sinceModifiedTime.Offset.TotalHours}/{windowStart:yyyy-MM-ddTHH:mm:ss.fff}/{windowStart.Offset.TotalHours}", SerializationMethod.MessagePack);
        } catch(Exception ex)
        {
            logger.Error(ex);
            return ResultMessage<IEnumerable<Block>>.Fail(ex.Message);
        }
    }
    
    public async Task<ResultMessage<IEnumerable<Block>>> PullSinceAsync(DateTimeOffset since)
    {
        try
        {
            return await webapi.GetExpectResultMessageAsync<IEnumerable<Block>>($"{path}/since/{since:yyyy-MM-ddTHH:mm:ss.fff}", SerializationMethod.MessagePack);
        }
        catch (Exception ex)
        {
            logger.Error(ex);
            return ResultMessage<IEnumerable<Block>>.Fail(ex.Message);
        }
    }
}
