/*
 * Fetches sales from the web API under the "sales" path. It converts protobuf payloads into Sale
 * objects and wraps the outcome in a ResultMessage. It can look up a sale's numeric id, pull
 * changes and deletions since a given time, and load a date range in chunks.
 */
using Yummy.Sync;
using Yummy.Sales;
using Yummy.Types;
using Yummy.Serialisation;
using System.Threading;

namespace GalviVan.Sales;

public class SaleWebQuery : ITimeframeQuery<Sale>, IRegularQuery<Sale, int>
{
    private readonly YummyWebApiClient webapi;
    private readonly string path = "sales";
    public SaleWebQuery(YummyWebApiClient webapi)
    {
        this.webapi = webapi;
    }

    public async Task<ResultMessage<int>> GetSaleIdAsync(Guid saleGuid)
    {
        try
        {
            // Any exception is turned into a failed result that carries the exception's message.
            return await webapi.GetExpectResultMessageAsync<int>($"{path}/getid/{saleGuid}", SerializationMethod.Json);
        } catch(Exception e)
        {
            return ResultMessage<int>.Fail(e.Message);
        }
    }

    public async Task<ResultMessage<IEnumerable<Sale>>> PullChangesAsync(DateTimeOffset sinceModifiedTime, DateTimeOffset windowStart)
    {
        var sales = new List<Sale>();
        try
        {
            // Each timestamp is sent to the millisecond, followed by its offset in hours as a
            // separate segment. An offset of +05:30, for example, is sent as 5.5.
            var download =
                await webapi.GetResultMessageAsync<IEnumerable<SaleProto>>(
                    $"{path}/pullchangesp/{sinceModifiedTime:yyyy-MM-ddTHH:mm:ss.fff}/{sinceModifiedTime.Offset.TotalHours}/{windowStart:yyyy-MM-ddTHH:mm:ss.fff}/{windowStart.Offset.TotalHours}",
                    SerializationMethod.Protobuf);
            if (download.Success)
            {
                // The converted sales are materialised into a list before they are wrapped in the
                // result.
                return ResultMessage.Succeed(download.Result.Select(a => SaleProto.ToSale(a)).ToList().AsEnumerable());
            }
            else
            {
                return ResultMessage<IEnumerable<Sale>>.Fail(download.Message);
            }
        }
        catch (Exception e)
        {
            return ResultMessage<IEnumerable<Sale>>.Fail(e.Message);
        }
        
    }

    public Task<ResultMessage<IEnumerable<int>>> GetDeletedAsync(DateTimeOffset since)
    {
        // The result is returned as the client gives it, with no try/catch of its own.
        return webapi.GetResultMessageAsync<IEnumerable<int>>($"{path}/deletionsp/{since:yyyy-MM-ddTHH:mm:ss.fff}/{since.Offset.TotalHours}", SerializationMethod.Protobuf);
    }

    public Task<ResultMessage<IEnumerable<Sale>>> PullSinceAsync(DateTimeOffset since)
    {
        // The end is one year ahead of now, to take in sales dated in the future. The start is
        // converted to local time so that it matches the end.
        return GetPeriodAsync(since.LocalDateTime, DateTime.Now.AddYears(1));
    }

    public async Task<ResultMessage<IEnumerable<Sale>>> GetPeriodAsync(DateTime start, DateTime end)
    {
        var sales = new List<Sale>();
        var cancel = new CancellationTokenSource();
        // Called once per downloaded chunk. It converts the protos in that chunk and appends them
        // to the shared list.
        Func<IEnumerable<SaleProto>, Task> processor = protos =>
        {
            var s = protos.Select(a => SaleProto.ToSale(a));
            sales.AddRange(s);
            return Task.CompletedTask;
        };

        try
        {
            // Start and end are sent without an offset, as the DateTime values they are.
            var chunkDownload = await webapi.ProcessFromDownload($"{path}/period/{start.ToString("yyyy-MM-ddTHH:mm:ss.fff")}/{end.ToString("yyyy-MM-ddTHH:mm:ss.fff")}", SerializationMethod.Protobuf, processor, cancel.Token);
            if (chunkDownload.Success)
            {
                // On success the sales from all chunks are returned, with the highest GrowerSaleId
                // first.
                return ResultMessage.Succeed(sales.OrderByDescending(a => a.GrowerSaleId).ToList().AsEnumerable());
            }
            else
            {
                return ResultMessage<IEnumerable<Sale>>.Fail(chunkDownload.Message);
            }
        }
        catch (Exception e)
        {
            return ResultMessage<IEnumerable<Sale>>.Fail(e.Message);
        }
        
    }
}
