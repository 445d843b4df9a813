/*
 * Keeps batch numbers keyed by BatchNumberGuid and timed by StartTime, and can renumber a stored
 * batch in place.
 */
using Yummy.Packing;

namespace GalviVan.DataStore
{
    public class BatchNumberMemStore : SeriousMemStore<BatchNumber, Guid>
    {
        public BatchNumberMemStore(TimeSpan keepWindow) : base(
            a => a.BatchNumberGuid,
            a => a.StartTime,
            keepWindow)
        { }

        public async Task UpdateBatchSequenceNumber(Guid batchGuid, int newBatchId)
        {
            var batch = allthings.FirstOrDefault(a => a.BatchNumberGuid == batchGuid);

            // An unknown guid gives null and the call does nothing. A match is changed through
            // SetNumber on the stored instance itself.
            batch?.SetNumber(newBatchId);
        }
    }
}
