/*
 * Keeps block cells keyed by CellId in the time-windowed store. Pruning and queries use
 * BlockCell's own active-since and active-during-period rules instead of a raw timestamp
 * comparison. Times are cut to the date before being passed on, and employeeId is not consulted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Agronomy;

namespace GalviVan.DataStore
{
    public class BlockCellMemoryStore : RegularMemoryStore<BlockCell, int>
    {
        public BlockCellMemoryStore(TimeSpan keepWindow) : base(
            a => a.CellId,
            a => a.EffectiveDate,
            keepWindow)
        {
        }

        public override bool ClearOld()
        {
            var remainingRecords = BlockCell.FindActiveSince(allthings, WindowStart.DateTime);

            // If every record is still active, the list is left untouched. Otherwise the records
            // that FindActiveSince did not return are removed. The result is true either way.
            if (remainingRecords.Count() == allthings.Count)
            {
                return true;
            }

            allthings.RemoveAll(a => !remainingRecords.Contains(a));

            return true;
        }

        public override IEnumerable<BlockCell> GetPeriod(DateTimeOffset start, DateTimeOffset end,
            int? employeeId = null)
        {
            // The time of day is dropped, so a start at 15:00 counts from midnight of that same
            // day.
            var startDate = start.Date;
            var endDate = end.Date;

            return BlockCell.FindActiveDuringPeriod(allthings, startDate, endDate);
        }

        public override IEnumerable<BlockCell> GetSince(DateTimeOffset since, int? employeeId = null)
        {
            var date = since.Date;

            return BlockCell.FindActiveSince(allthings, date);
        }
    }
}
