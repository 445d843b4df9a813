/*
 * Keeps pick records in the windowed store, keyed by PickRecordGuid, timed by PickedAt and
 * attributed by EmployeeId. It adds location and station queries and handlers for pick-record
 * change events. The queries join records to a caller-supplied block list, because a record
 * carries only a BlockId and the location comes from its block. Each event handler finds the first
 * record with the event's guid, then either removes it or puts an altered copy made with a with
 * expression in its slot. An unknown guid leaves the store unchanged.
 */
using Yummy.Picking;
using Yummy.Types;
using System.Linq;

namespace GalviVan.DataStore
{
    public class PickRecordMemoryStore : RegularMemoryStore<PickRecord, Guid>, IPickRecordClientPickingMemoryStore
        , IAsyncMessageConsumer<ClientPickRecordDeletedEvent>
        , IAsyncMessageConsumer<PickRecordBlockComboUpdatedEvent>
        , IAsyncMessageConsumer<PickRecordContainerTypeUpdatedEvent>
        , IAsyncMessageConsumer<PickRecordQuantityUpdatedEvent>
        , IAsyncMessageConsumer<PickRecordEmployeeUpdatedEvent>
        , IAsyncMessageConsumer<PickRecordWeightUpdatedEvent>
    {
        public PickRecordMemoryStore(TimeSpan keepWindow) : base(
            a => a.PickRecordGuid,
            a => a.PickedAt,
            keepWindow,
            a => a.EmployeeId)
        {
        }

        /// <summary>
        /// Returns all PickRecords for the given location and date range
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="locationIds"></param>
        /// <param name="blocks"></param>
        /// <returns></returns>
        public IEnumerable<PickRecord> GetPickingDataByLocation(DateTime startDate, DateTime endDate, IEnumerable<int> locationIds, IEnumerable<Yummy.Agronomy.Block> blocks)
        {
            // The location filter is first turned into a set of block ids, so a record whose block
            // is not in the supplied blocks is never returned.
            var matchingBlocks = blocks.Where(a => locationIds.Contains(a.LocationId)).Select(a => a.BlockId).ToArray();

            // The window is half-open on whole days: PickedAt from midnight of startDate up to,
            // but not including, midnight of endDate. Passing the same day for both returns
            // nothing, so a single day needs endDate one day later.
            var retData = allthings.Where(a =>
                matchingBlocks.Contains(a.BlockId)
                && a.PickedAt >= startDate.Date
                && a.PickedAt < endDate.Date).ToArray();
            return retData;
        }

        public IEnumerable<int> GetPickingLocationsForStation(DateTime startDate, DateTime endDate, string stationName, IEnumerable<Yummy.Agronomy.Block> blocks)
        {
            var pickData = allthings.Where(a =>
                a.StationName == stationName
                && a.PickedAt >= startDate.Date
                && a.PickedAt < endDate.Date);

            // Distinct ids limit the block lookup below to one linear search per block rather than
            // one per record.
            var blockIds = pickData.Select(a => a.BlockId).Distinct().ToArray();

            var locationIds = new HashSet<int>();
            foreach (var blockId in blockIds)
            {
                // A block id that is missing from blocks is skipped. The HashSet folds blocks that
                // share a location into one id.
                var block = blocks.FirstOrDefault(a => a.BlockId == blockId);
                if (block is not null)
                {
                    locationIds.Add(block.LocationId);
                }
            }

            return locationIds.ToArray();
        }

        public async Task ConsumeAsync(IEnvelope<ClientPickRecordDeletedEvent> message)
        {
            var toRemove = allthings.FirstOrDefault(a => a.PickRecordGuid == message.TBody.PickRecordGuid);
            // The default for this reference type is null, so nothing is removed when no record
            // has the guid.
            if (toRemove != default)
            {
                allthings.Remove(toRemove);
            }
        }

        public async Task ConsumeAsync(IEnvelope<PickRecordBlockComboUpdatedEvent> message)
        {
            var updEvent = message.TBody;
            for (var i = 0; i < allthings.Count; i++)
            {
                if (allthings[i].PickRecordGuid == updEvent.PickRecordGuid)
                {
                    // The record is replaced, not mutated: with copies it carrying the new block,
                    // row and cell ids, and any code still holding the old instance keeps the old
                    // values. Only the first matching index is changed.
                    allthings[i] = allthings[i] with { BlockId = updEvent.BlockId, RowId = updEvent.RowId, CellId = updEvent.CellId };
                    return;
                }
            }
        }

        public async Task ConsumeAsync(IEnvelope<PickRecordContainerTypeUpdatedEvent> message)
        {
            var updEvent = message.TBody;
            for (var i = 0; i < allthings.Count; i++)
            {
                if (allthings[i].PickRecordGuid == updEvent.PickRecordGuid)
                {
                    // Same replace-by-copy pattern as the handler above; only UnitId changes.
                    allthings[i] = allthings[i] with { UnitId = updEvent.UnitId };
                    return;
                }
            }
        }

        public async Task ConsumeAsync(IEnvelope<PickRecordQuantityUpdatedEvent> message)
        {
            var updEvent = message.TBody;
            for (var i = 0; i < allthings.Count; i++)
            {
                if (allthings[i].PickRecordGuid == updEvent.PickRecordGuid)
                {
                    // The numerator and denominator are copied together so the fill factor is
                    // never half updated in the stored copy.
                    allthings[i] = allthings[i] with { FillFactorNumerator = updEvent.Numerator, FillFactorDenominator = updEvent.Denominator };
                    return;
                }
            }
        }

        public async Task ConsumeAsync(IEnvelope<PickRecordEmployeeUpdatedEvent> message)
        {
            var updEvent = message.TBody;
            for (var i = 0; i < allthings.Count; i++)
            {
                if (allthings[i].PickRecordGuid == updEvent.PickRecordGuid)
                {
                    allthings[i] = allthings[i] with { EmployeeId = updEvent.EmployeeId };
                    return;
                }
            }
        }

        public async Task ConsumeAsync(IEnvelope<PickRecordWeightUpdatedEvent> message)
        {
            var updEvent = message.TBody;
            for (var i = 0; i < allthings.Count; i++)
            {
                if (allthings[i].PickRecordGuid == updEvent.PickRecordGuid)
                {
                    // Both weights are cast to float while copying. As in the other handlers, the
                    // loop stops at the first match.
                    allthings[i] = allthings[i] with { NetWeight = (float)updEvent.NewNetWeight, EmptyWeight = (float)updEvent.NewEmptyWeight };
                    return;
                }
            }
        }

    }
}
