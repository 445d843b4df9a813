/*
 * Mergeable datastore for time-stamped data, read since a moment or within a period and optionally
 * filtered by employee id. It also offers a KeepWindow span, ClearOldAsync and a nullable
 * GetBeginning date.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System;

namespace GalviVan.DataStore;

public interface ISeriousDatastore<T> : IMergeableDatastore<T>
{
    Task<IEnumerable<T>> GetSinceAsync(DateTimeOffset since, int? employeeId = null);
    Task<IEnumerable<T>> GetPeriodAsync(DateTimeOffset start, DateTimeOffset end, int? employeeId = null);
    Task<bool> ClearOldAsync();
    Task<DateTime?> GetBeginning();
    TimeSpan KeepWindow { get; }
}
