/*
 * Reads daily picking statistics for a whole season or a date range from the web API under
 * "pickstats", optionally asking the server to refresh, and returns an empty list whenever the
 * result reports failure.
 */
using Yummy.App;
using Yummy.Picking;
using Yummy.Types;

namespace GalviVan.Picking
{
    public class DailyPickingWebQuery : ICachedSeasonQuery<DailyPickingStats>
    {
        const string statsPath = "pickstats";
        readonly YummyWebApiClient webapi;

        public DailyPickingWebQuery(YummyWebApiClient api)
        {
            webapi = api;
        }

        public async Task<IEnumerable<DailyPickingStats>> GetSeasonAsync(YummySeason season, bool refresh)
        {
            var rpath = refresh ? "/refresh" : "";
            // Seasons are addressed only by the year of SeasonStartDate; a refresh request appends
            // /refresh after the year, and range requests below send dates without a time part.
            var messageResult = await webapi.GetResultMessageAsync<IEnumerable<DailyPickingStats>>($"{statsPath}/dailystatsseason/{season.SeasonStartDate.Year}{rpath}", 30);
            if (messageResult.Success)
            {
                return messageResult.Result;
            }
            return new List<DailyPickingStats>();
        }

        public async Task<IEnumerable<DailyPickingStats>> GetDateRangeAsync(DateTime startDate, DateTime endDate, bool refresh)
        {
            var rpath = refresh ? "/refresh" : "";
            var messageResult = await webapi.GetResultMessageAsync<IEnumerable<DailyPickingStats>>($"{statsPath}/dailystats/{startDate:yyyy-MM-dd}/{endDate:yyyy-MM-dd}{rpath}", 30);
            if (messageResult.Success)
            {
                return messageResult.Result;
            }
            return new List<DailyPickingStats>();
        }
    }
}
