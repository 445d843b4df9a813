/*
 * Fetches pallets from the web API under the "pallet" route, turning protobuf PalletProto payloads
 * into Pallet objects. Timestamps are sent to millisecond precision, with the offset sent as a
 * separate total-hours segment where one is used. Most methods catch exceptions and return a
 * failed ResultMessage carrying the exception message. GetDeletedAsync returns the client's task
 * as it is, and PullSinceAsync delegates to GetPeriodAsync, which gathers a streamed download
 * batch by batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Yummy.Packing;
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Packing
{
    public class PalletWebQuery : IRegularQuery<Pallet, Guid>, ITimeframeQuery<Pallet>
    {
        private readonly YummyWebApiClient webapi;
        /// <summary>
        /// Route prefix for every request this class builds.
        /// </summary>
        private readonly string path = "pallet";

        public PalletWebQuery(YummyWebApiClient webapi)
        {
            this.webapi = webapi;
        }

        public async Task<ResultMessage<int>> GetPalletIdAsync(Guid palletGuid)
        {
            try
            {
                return await webapi.GetExpectResultMessageAsync<int>($"{path}/getid/{palletGuid}");
            }
            catch(Exception ex)
            {
                return ResultMessage<int>.Fail(ex.Message);
            }
        }

        public async Task<ResultMessage<IEnumerable<Pallet>>> PullChangesAsync(DateTimeOffset sinceModifiedTime, DateTimeOffset windowStart)
        {
            try
            {
                // Each timestamp becomes two segments, the wall-clock time and its offset in
                // hours, so an offset of +05:30 is sent as 5.5.
                var response = await webapi.GetResultMessageAsync<IEnumerable<PalletProto>>($"{path}/pullchangesp/{sinceModifiedTime:yyyy-MM-ddTHH:mm:ss.fff}/{sinceModifiedTime.Offset.TotalHours}/{windowStart:yyyy-MM-ddTHH:mm:ss.fff}/{windowStart.Offset.TotalHours}", SerializationMethod.Protobuf);
                if (response.Success)
                {
                    // ToList forces the conversion to run here, inside the try, so a bad proto
                    // becomes a failed result instead of an error later during enumeration.
                    return ResultMessage.Succeed(response.Result.Select(a => PalletProto.ToPallet(a)).ToList().AsEnumerable(), "");
                }
                else
                {
                    return ResultMessage<IEnumerable<Pallet>>.Fail(response.Message);
                }
            }
            catch (Exception e)
            {
                return ResultMessage<IEnumerable<Pallet>>.Fail(e.Message);
            }
        }

        public Task<ResultMessage<IEnumerable<Guid>>> GetDeletedAsync(DateTimeOffset since)
        {
            // Not wrapped in try/catch, so an exception from the client reaches the caller instead
            // of becoming a failed result.
            return webapi.GetResultMessageAsync<IEnumerable<Guid>>($"{path}/deletions/{since:yyyy-MM-ddTHH:mm:ss.fff}/{since.Offset.TotalHours}");
        }

        public Task<ResultMessage<IEnumerable<Pallet>>> PullSinceAsync(DateTimeOffset since)
        {
            // since is converted to local time so that it matches the end, which is one day past
            // now.
            return GetPeriodAsync(since.LocalDateTime, DateTime.Now.AddDays(1));
        }

        public async Task<ResultMessage<IEnumerable<Pallet>>> GetPeriodAsync(DateTime start, DateTime end)
        {
            // Filled by the processor as each downloaded batch arrives, so it holds every batch
            // once the download finishes.
            var pallets = new List<Pallet>();
            var cancel = new CancellationTokenSource();
            var processor = new Func<IEnumerable<PalletProto>, Task>(protos =>
            {
                var thesePallets = protos.Select(a => PalletProto.ToPallet(a));
                pallets.AddRange(thesePallets);
                return Task.CompletedTask;
            });
            try
            {
               // Unlike the other routes, start and end are sent without an offset segment.
               var response =  await webapi.ProcessFromDownload($"{path}/period/{start:yyyy-MM-ddTHH:mm:ss.fff}/{end:yyyy-MM-ddTHH:mm:ss.fff}", SerializationMethod.Protobuf, processor, cancel.Token, null, 10);
                if (response.Success)
                {
                    return ResultMessage.Succeed(pallets.AsEnumerable(), "");
                }
                else
                {
                    // On failure, any pallets already gathered from earlier batches are discarded.
                    return ResultMessage<IEnumerable<Pallet>>.Fail(response.Message);
                }
            }
            catch(Exception e)
            {
                return ResultMessage<IEnumerable<Pallet>>.Fail(e.Message);
            }
        }
    }
}
