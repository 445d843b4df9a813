/*
 * Keeps block rows keyed by RowId in the time-windowed store. Pruning and queries are delegated to
 * BlockRow's activity rules rather than a plain timestamp comparison. employeeId is ignored in
 * both queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Agronomy;

namespace GalviVan.DataStore
{
    internal class BlockRowMemoryStore : RegularMemoryStore<BlockRow, int>
    {
        public BlockRowMemoryStore(TimeSpan keepWindow) : base(
            a => a.RowId,
            a => a.EffectiveDate,
            keepWindow)
        {
        }

        public override bool ClearOld()
        {
            var remainingRecords = BlockRow.FindActiveSince(allthings, WindowStart.DateTime);

            // When FindActiveSince keeps all records, the list stays as it is. Otherwise each
            // record not in the active set is removed. The return value is always true.
            if (remainingRecords.Count() == allthings.Count)
            {
                return true;
            }

            allthings.RemoveAll(a => !remainingRecords.Contains(a));

            return true;
        }

        public override IEnumerable<BlockRow> GetPeriod(DateTimeOffset start, DateTimeOffset end,
            int? employeeId = null)
        {
            var startDate = start.Date;
            var endDate = end.Date;

            return BlockRow.FindActiveDuringPeriod(allthings, startDate, endDate);
        }

        public override IEnumerable<BlockRow> GetSince(DateTimeOffset since, int? employeeId = null)
        {
            // Only the date part of since is used, so 15:00 on a day means from midnight of that
            // day.
            var date = since.Date;

            return BlockRow.FindActiveSince(allthings, date);
        }
    }
}
