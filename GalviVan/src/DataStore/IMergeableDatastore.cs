/*
 * Datastore that merges incoming items and keeps a nullable sync version number, which is set
 * together with a sync time.
 */
namespace GalviVan.DataStore
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System;

    public interface IMergeableDatastore<T>  : IBasicDatastore<T>
    {
        Task<long?> GetSyncVersionAsync();
        Task SetSyncVersionAsync(DateTimeOffset time, long version);
        Task<bool> MergeAsync(IEnumerable<T> things);
    }
}
