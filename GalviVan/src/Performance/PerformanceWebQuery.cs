/*
 * Reads packer performance and warning data from the web API under the performance path. Each
 * method builds a dated URL and sends one GET with the value 30 passed to the client. On failure
 * it returns an empty list instead of the error. Callers therefore cannot tell a failed call from
 * a day with no data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Performance;
using Yummy.Types;
using Yummy.List;

namespace GalviVan.Performance
{
    public class PerformanceWebQuery : IPerformanceQuery, IPendingWarningQuery
    {
        const string path = "performance";

        readonly YummyWebApiClient webapi;
        public PerformanceWebQuery(YummyWebApiClient api)
        {
            this.webapi = api;
        }

        /// <summary>
        /// The day is formatted yyyy-MM-dd, so its time part is dropped; a failed result gives a
        /// new empty list, never null.
        /// </summary>
        public async Task<IEnumerable<PerfPackerPunnet>> GetPunnetPackerPerformanceAsync(DateTime day)
        {
            var result = await webapi.GetResultMessageAsync<IEnumerable<PerfPackerPunnet>>($"{path}/punnetpacker/" + day.ToString("yyyy-MM-dd"), 30);
            if (result.Success) { return result.Result; }
            return new List<PerfPackerPunnet>();
        }

        /// <summary>
        /// Uses the same day format and empty-on-failure rule, on the emptytraypackers endpoint.
        /// </summary>
        public async Task<IEnumerable<EmptyTrayPacker>> GetEmptyTrayPackersAsync(DateTime day)
        {
            var result = await webapi.GetResultMessageAsync<IEnumerable<EmptyTrayPacker>>($"{path}/emptytraypackers/" + day.ToString("yyyy-MM-dd"), 30);
            if (result.Success) { return result.Result; }
            return new List<EmptyTrayPacker>();
        }

        /// <summary>
        /// Uses the same day format and empty-on-failure rule, on the traypackerdetails endpoint.
        /// </summary>
        public async Task<IEnumerable<TrayPackerDetail>> GetTrayPackerDetailAsync(DateTime day)
        {
            var result = await webapi.GetResultMessageAsync<IEnumerable<TrayPackerDetail>>($"{path}/traypackerdetails/" + day.ToString("yyyy-MM-dd"), 30);
            if (result.Success) { return result.Result; }
            return new List<TrayPackerDetail>();
        }

        /// <summary>
        /// Gets warnings for one day; the week overload below uses a different endpoint.
        /// </summary>
        public async Task<IEnumerable<Warning>> GetWarningsAsync(DateTime day)
        {
            var result = await webapi.GetResultMessageAsync<IEnumerable<Warning>>($"{path}/warning/" + day.ToString("yyyy-MM-dd"), 30);
            if (result.Success) { return result.Result; }
            return new List<Warning>();
        }

        public async Task<IEnumerable<Warning>> GetWarningsAsync(YummyWeek week)
        {
            // The week is sent as its Date formatted yyyy-MM-dd, so the server works out the rest
            // of the week.
            var result = await webapi.GetResultMessageAsync<IEnumerable<Warning>>($"{path}/warningweek/" + week.Date.ToString("yyyy-MM-dd"), 30);
            if (result.Success) { return result.Result; }
            return new List<Warning>();
        }

        public async Task<IEnumerable<Warning>> GetWarningsSinceAsync(DateTime since)
        {
            // Only the date of since is sent, under warning/period, so any time part is dropped.
            var result = await webapi.GetResultMessageAsync<IEnumerable<Warning>>($"{path}/warning/period/" + since.Date.ToString("yyyy-MM-dd"), 30);
            if (result.Success) { return result.Result; }
            return new List<Warning>();
        }

        public async Task<IEnumerable<WarningType>> GetWarningTypesAsync()
        {
            // The path is written out in full, but it is the same as the path prefix plus
            // warningtypes.
            var result = await webapi.GetResultMessageAsync<IEnumerable<WarningType>>($"performance/warningtypes", 30);
            // The check is inverted from the other methods, but a failure still gives an empty
            // list.
            if (!result.Success) { return new List<WarningType>(); }
            return result.Result;
        }

        public async Task<IEnumerable<Warning>> GetPendingWarningsAsync(DateTime day)
        {
            // Gets pending warnings for one day; this overload and the two below share the name
            // but use three endpoints.
            var result = await webapi.GetResultMessageAsync<IEnumerable<Warning>>($"{path}/warning/pending/" + day.ToString("yyyy-MM-dd"), 30);
            if (result.Success) { return result.Result; }
            return new List<Warning>();
        }

        public async Task<IEnumerable<Warning>> GetPendingWarningsAsync(YummyWeek week)
        {
            // The week's Date is sent under warning/pending/week.
            var result = await webapi.GetResultMessageAsync<IEnumerable<Warning>>($"{path}/warning/pending/week/" + week.Date.ToString("yyyy-MM-dd"), 30);
            if (result.Success) { return result.Result; }
            return new List<Warning>();
        }

        public async Task<IEnumerable<Warning>> GetPendingWarningsAsync()
        {
            // Sends no date, so this asks for every pending warning the server returns.
            var result = await webapi.GetResultMessageAsync<IEnumerable<Warning>>($"{path}/warning/pending", 30);
            if (result.Success) { return result.Result; }
            return new List<Warning>();
        }
    }
}
