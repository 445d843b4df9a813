/*
 * Adds change-feed merging to the lookup store. Each tracking record is applied in order: inserts
 * and updates go through AddOrUpdate, and deletes go through the key derived from the record's
 * value.
 */
using System.Collections.Generic;
using Yummy.Sync;

namespace GalviVan.DataStore;

public class ChangeTrackingLookupMemoryStore<T, PK> : BasicLookupMemStore<T, PK>, IChangeTrackingMergeableMemoryStore<T, PK>
    where T : class
    where PK : IEquatable<PK>
{
    public ChangeTrackingLookupMemoryStore(Func<T, PK> keySelector) : base(keySelector)
    {
    }

    public void Merge(IEnumerable<ChangeTrackingRecord<T>> trackingRecords)
    {
        foreach (var record in trackingRecords)
        {
            // Records apply in sequence, so an insert followed by a delete for the same key leaves
            // it absent. Any operation character other than I, U or D is skipped.
            switch (record.Operation)
            {
                case 'I':
                case 'U':
                    AddOrUpdate(record.Value);

                    break;
                case 'D':
                    Delete(keySelector.Invoke(record.Value));
                    break;
            }
        }
    }
}
