/*
 * Time-based sync query keyed by PK. It adds a pull of changes modified since a time within a
 * window, and a read of the keys deleted since a time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Sync
{
    public interface IRegularQuery<T, PK> : ITimeframeQuery<T>
        where T : class
        where PK : IEquatable<PK>
    {
        Task<ResultMessage<IEnumerable<T>>> PullChangesAsync(DateTimeOffset sinceModifiedTime, DateTimeOffset windowStart);
        Task<ResultMessage<IEnumerable<PK>>> GetDeletedAsync(DateTimeOffset since);
    }
}
