/*
 * Time-window reads: records since a DateTimeOffset moment, or records within a start and end
 * date.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Sync
{
    public interface ITimeframeQuery<T>
    {
        Task<ResultMessage<IEnumerable<T>>> PullSinceAsync(DateTimeOffset since);
        Task<ResultMessage<IEnumerable<T>>> GetPeriodAsync(DateTime start, DateTime end);
    }
}
