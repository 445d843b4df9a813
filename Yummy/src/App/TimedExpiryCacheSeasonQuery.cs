/*
 * Wraps a season query with a cache. GetSeasonAsync serves the cached list for a season until
 * refresh is requested or the expiry has passed since the last load, and otherwise reloads from
 * the source and stores the result. Date range queries always go straight to the source.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Serialisation;
using Yummy.Types;

namespace Yummy.App
{
    public class TimedExpiryCacheSeasonQuery<T> : ICachedSeasonQuery<T>
    {
        /// <summary>
        /// One timestamp covers every season, so loading any season restarts the expiry for all of
        /// them; null means nothing has been loaded yet.
        /// </summary>
        DateTime? lastRefresh;
        TimeSpan expiry;
        readonly ISeasonQuery<T> sourceQuery;
        readonly ICacheStore cache;
        public TimedExpiryCacheSeasonQuery(ISeasonQuery<T> sourceQuery, ICacheStore cache, TimeSpan expiry)
        {
            this.sourceQuery = sourceQuery;
            this.cache = cache;
            this.expiry = expiry;

            this.lastRefresh = null;
        }

        public async Task<IEnumerable<T>> GetSeasonAsync(YummySeason season, bool refresh)
        {
            // The key is the type name followed by the season's text, so every season of one T
            // shares a cache store but not an entry.
            var id = $"{typeof(T).Name}{season}";
            if (!refresh && !isItTimeToRefresh())
            {
                var cachedResults = await cache.GetAsync<List<T>>(id);
                // A null from the cache, such as nothing stored yet, falls through to the source
                // even before expiry.
                if (cachedResults != null)
                {
                    return cachedResults;
                }
            }

            var sourceResults = (await sourceQuery.GetSeasonAsync(season)).ToList();
            await cache.SetAsync(id, sourceResults);
            lastRefresh = DateTime.Now;
            return sourceResults;
        }

        public async Task<IEnumerable<T>> GetDateRangeAsync(DateTime startDate, DateTime endDate, bool refresh)
        {
            return (await sourceQuery.GetDateRangeAsync(startDate, endDate)).ToList();
        }

        bool isItTimeToRefresh()
        {
            if (!this.lastRefresh.HasValue) return true;

            return DateTime.Now > lastRefresh.Value.Add(this.expiry);
        }
    }

}
