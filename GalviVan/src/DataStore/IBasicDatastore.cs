/*
 * Minimal persistent store contract: read all items, insert in bulk, clear, and remove or update
 * one item, with each write reporting a bool. It also stores the last sync time, which comes back
 * as nullable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Yummy.Types;

namespace GalviVan.DataStore;

public interface IBasicDatastore<T>
{
    Task<IEnumerable<T>> GetAllAsync();
    Task<bool> InsertManyAsync(IEnumerable<T> things);
    Task<bool> ClearAsync();
    Task<bool> RemoveAsync(T thing);
    Task<bool> UpdateAsync(T thing);

    Task<DateTimeOffset?> GetSyncTimeAsync();
    Task SetSyncTimeAsync(DateTimeOffset time);
    Task<ResultMessage> ClearSyncInfo();
}
