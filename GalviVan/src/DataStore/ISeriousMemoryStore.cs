/*
 * Memory store counterpart of the serious datastore, reading items since a moment or within a
 * period, optionally for one employee id, and exposing its window start.
 */
using System;
using System.Collections.Generic;

namespace GalviVan.DataStore;

public interface ISeriousMemoryStore<T, PK> : IMergeableMemoryStore<T, PK> where T : class where PK : IEquatable<PK>
{
    IEnumerable<T> GetSince(DateTimeOffset since, int? employeeId = null);
    IEnumerable<T> GetPeriod(DateTimeOffset start, DateTimeOffset end, int? employeeId = null);
    DateTimeOffset WindowStart { get; }
}
