/*
 * Extends a mergeable datastore with a merge that takes change-tracking records wrapping each item
 * instead of bare items.
 */
using Yummy.Sync;

namespace GalviVan.DataStore;

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

public interface IChangeTrackingMergeableDatastore<T> : IMergeableDatastore<T>, IBasicDatastore<T>
{
    Task<bool> MergeAsync(IEnumerable<ChangeTrackingRecord<T>> trackingRecord);
}
