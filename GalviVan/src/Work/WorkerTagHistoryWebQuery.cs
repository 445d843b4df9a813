/*
 * Fetches worker tag history from the web API in three ways: after a sequence id, since a point in
 * time, or within a period. Each public method builds a route under the shared path and hands it
 * to the private pull helper, which turns the server's slim records into local records.
 */
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;
using Yummy.Work;

namespace GalviVan.Work
{
    public partial class WorkerTagHistoryWebQuery : ISequenceQuery<WorkerTagLocalHistory>, ITimeframeQuery<WorkerTagLocalHistory>
    {
        private readonly YummyWebApiClient apiClient;
        /// <summary>
        /// Sequence and timeframe pulls for worker tag history go through this client.
        /// </summary>
        public WorkerTagHistoryWebQuery(YummyWebApiClient apiClient)
        {
            this.apiClient = apiClient;
        }

        private const string path = "work/workertaghistory";

        /// <summary>
        /// The since argument is ignored; only the sequence id reaches the server.
        /// </summary>
        public Task<ResultMessage<IEnumerable<WorkerTagLocalHistory>>> PullAfterAsync(int afterSequenceId, DateTime? since = null) =>
            pull($"{path}/after/{afterSequenceId}");

        /// <summary>
        /// The time goes without its offset, which follows as a separate segment in hours, so 08:00
        /// at +13:00 sends ".../08:00:00.000/13".
        /// </summary>
        public Task<ResultMessage<IEnumerable<WorkerTagLocalHistory>>> PullSinceAsync(DateTimeOffset since) =>
            pull($"{path}/since/{since:yyyy-MM-ddTHH:mm:ss.fff}/{since.Offset.TotalHours}");

        public Task<ResultMessage<IEnumerable<WorkerTagLocalHistory>>> GetPeriodAsync(DateTime start, DateTime end) =>
            pull($"{path}/period/{start:yyyy-MM-ddTHH:mm:ss.fff}/{end:yyyy-MM-ddTHH:mm:ss.fff}");

        /// <summary>
        /// The server holds the slim records; each becomes a local record with its own LocalId.
        /// </summary>
        private async Task<ResultMessage<IEnumerable<WorkerTagLocalHistory>>> pull(string route)
        {
            var r = await apiClient.GetExpectResultMessageAsync<IEnumerable<WorkerTagHistorySlim>>(route);
            // On failure only the message is carried over, and Result is never read.
            if (!r.Success)
                return ResultMessage<IEnumerable<WorkerTagLocalHistory>>.Fail(r.Message);
            // ToArray runs the conversion once, here, instead of on each later enumeration.
            return ResultMessage<IEnumerable<WorkerTagLocalHistory>>.Succeed(r.Result.Select(WorkerTagLocalHistory.FromPure).ToArray(), r.Message);
        }
    }
}
