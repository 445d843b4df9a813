/*
 * Timeframe query that can also pull records after a sequence id, with an optional date filter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Sync
{
    public interface ISequenceQuery<T> : ITimeframeQuery<T>
    {
        Task<ResultMessage<IEnumerable<T>>> PullAfterAsync(int afterSequenceId, DateTime? since = null);
    }
}
