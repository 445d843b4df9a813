/*
 * Keeps blocks keyed by BlockId in the time-windowed store. Block's own activity rules decide
 * which records survive pruning and which match a period or a since query. employeeId is accepted
 * but not used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Agronomy;

namespace GalviVan.DataStore
{
    public class BlockMemoryStore : RegularMemoryStore<Block, int>
    {
        public BlockMemoryStore(TimeSpan keepWindow) : base(
            a => a.BlockId,
            a => a.EffectiveDate,
            keepWindow)
        {
        }

        public override bool ClearOld()
        {
            var remainingRecords = Block.FindActiveSince(allthings, WindowStart.DateTime);

            // If the count of active records equals the stored count, nothing was dropped and
            // RemoveAll is skipped. The method reports true in both branches.
            if (remainingRecords.Count() == allthings.Count)
            {
                return true;
            }

            allthings.RemoveAll(a => !remainingRecords.Contains(a));

            return true;
        }

        public override IEnumerable<Block> GetPeriod(DateTimeOffset start, DateTimeOffset end,
            int? employeeId = null)
        {
            // Both bounds lose their time of day before the period test, so a query at 15:00
            // includes the whole start day.
            var startDate = start.Date;
            var endDate = end.Date;

            return Block.FindActiveDuringPeriod(allthings, startDate, endDate);
        }

        public override IEnumerable<Block> GetSince(DateTimeOffset since, int? employeeId = null)
        {
            var date = since.Date;

            return Block.FindActiveSince(allthings, date);
        }
    }
}
