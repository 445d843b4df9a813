/*
 * Turns batch-number queries into GET requests under packing/batchnumber on the web API client,
 * each passing 30 as its last argument. The lookup unwraps the result to a number or null, while
 * the pull and period calls hand back the ResultMessage as is, so callers check its success
 * themselves.
 */
using System.Collections;
using Yummy.Packing;
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Packing
{
    public class BatchNumberWebQuery : IBatchNumberQuery, ISequenceQuery<BatchNumber>, ITimeframeQuery<BatchNumber>
    {
        public BatchNumberWebQuery(YummyWebApiClient api)
        {
            webapi = api;
        }

        public async Task<int?> RequestNumberAsync()
        {
            throw new InvalidOperationException("no this idea is dead");
        }

        public async Task<int?> LookupNumberAsync(Guid batchNumberGuid)
        {
            var result = await webapi.GetExpectResultMessageAsync<int>($"{path}/lookup/{batchNumberGuid.ToString()}", SerializationMethod.Json, 30);
            return result.Success ? result.Result : null;
        }

        public Task<ResultMessage<IEnumerable<BatchNumber>>> PullSinceAsync(DateTimeOffset since)
        {
            // Only the calendar date of since, taken in its own offset, reaches the URL; the time
            // of day is dropped.
            return webapi.GetExpectResultMessageAsync<IEnumerable<BatchNumber>>(path + "/pullsincej/" + since.ToString("yyyy-MM-dd"), SerializationMethod.Json, 30);
        }

        public Task<ResultMessage<IEnumerable<BatchNumber>>> PullAfterAsync(int afterSequenceId, DateTime? since = null)
        {
            return webapi.GetExpectResultMessageAsync<IEnumerable<BatchNumber>>($"{path}/pullafterj/{afterSequenceId}", SerializationMethod.Json, 30);
        }

        public Task<ResultMessage<IEnumerable<BatchNumber>>> GetPeriodAsync(DateTime startDate, DateTime endDate)
        {
            // Unlike the other calls, this one passes no serialization method.
            return webapi.GetResultMessageAsync<IEnumerable<BatchNumber>>($"{path}/periodj/{startDate:yyyy-MM-dd}/{endDate:yyyy-MM-dd}", 30);
        }

        private const string path = "packing/batchnumber";
        private readonly YummyWebApiClient webapi;
    }
}
