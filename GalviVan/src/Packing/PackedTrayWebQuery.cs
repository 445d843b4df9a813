/*
 * Calls the central "traypacking" web endpoints, and each method builds one GET URL with dates
 * formatted as yyyy-MM-dd. It serves as a tray query, a sequence query and a timeframe query.
 * PullSinceAsync and PullAfterAsync fetch trays by date or by sequence id. The report calls add
 * shiftHours to the route, and the period and pull calls send only dates or ids.
 */
using System.Threading.Tasks;
using Yummy.Central;
using Yummy.Packing;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Packing
{
    public class PackedTrayWebQuery : ITrayPackingQuery, ISequenceQuery<PackedTray>, ITimeframeQuery<PackedTray>
    {
        private const string path = "traypacking";

        private readonly YummyWebApiClient webapi;
        /// <summary>
        /// Sent as the last route segment of the double-scan and packed-versus-sold requests only,
        /// for example traypacking/doublescans/{start}/{end}/3.
        /// </summary>
        private int shiftHours = 3;

        public PackedTrayWebQuery(YummyWebApiClient api)
        {
            webapi = api;
        }

        public async Task<IEnumerable<PackedTray>> GetDoubleScansAsync(DateTime startDate, DateTime endDate)
        {
            // A failed result gives an empty list, so callers see no double scans rather than an
            // error.
            var res = await webapi.GetResultMessageAsync<IEnumerable<PackedTray>>($"{path}/doublescans/{startDate:yyyy-MM-dd}/{endDate:yyyy-MM-dd}/{shiftHours}");
            if (res.Success)
                return res.Result;
            return new List<PackedTray>();
        }

        public async Task<IEnumerable<(string trayLabel, int packed, int sold)>> GetPackedVsSoldAsync(DateTime startDate, DateTime endDate)
        {
            // The response is read as (Row, Packed, Sold) tuples. Tuple element names are not part
            // of the type, so the result converts directly to the (trayLabel, packed, sold) return
            // shape. ToArray materializes it before returning.
            var res = await webapi.GetResultMessageAsync<IEnumerable<(string Row, int Packed, int Sold)>>($"{path}/comparetosold/{startDate:yyyy-MM-dd}/{endDate:yyyy-MM-dd}/{shiftHours}");
            if (res.Success)
                return res.Result.ToArray();
            return new List<(string Row, int Packed, int Sold)>();
        }

        public async Task<ResultMessage<IEnumerable<PackedTray>>> PullSinceAsync(DateTimeOffset since)
        {
            // Only the date part of since reaches the server. Any time of day on one date builds
            // the same URL, so the server can return trays from earlier that day.
            return await webapi.GetExpectResultMessageAsync<IEnumerable<PackedTray>>($"{path}/packedtray/{since.ToString("yyyy-MM-dd")}");
        }

        public async Task<ResultMessage<IEnumerable<PackedTray>>> PullAfterAsync(int afterSequenceId, DateTime? since = default)
        {
            return await webapi.GetExpectResultMessageAsync<IEnumerable<PackedTray>>($"{path}/packedtray/{afterSequenceId}");
        }

        public async Task<ResultMessage<IEnumerable<PackedTray>>> GetPeriodAsync(DateTime startDate, DateTime endDate)
        {
            return await webapi.GetExpectResultMessageAsync<IEnumerable<PackedTray>>($"{path}/packedtray/{startDate:yyyy-MM-dd}/{endDate:yyyy-MM-dd}");
        }
    }
}
