/*
 * In-memory counterpart of the change-tracking datastore, merging change-tracking records rather
 * than bare items.
 */
using System;
using System.Collections.Generic;
using Yummy.Sync;

namespace GalviVan.DataStore;

public interface IChangeTrackingMergeableMemoryStore<T, PK> : IMergeableMemoryStore<T, PK>
     where T : class where PK : IEquatable<PK>
{
    void Merge(IEnumerable<ChangeTrackingRecord<T>> trackingRecord);
}
