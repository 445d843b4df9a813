/*
 * Syncer built on change tracking that exposes its CurrentVersion. It can pull everything or the
 * changes for a version, and it reports the retention time, the minimum valid version and the
 * tracking status.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Sync
{
    public interface IProperSyncer<T> 
    {
        long CurrentVersion { get; }
        Task<ResultMessage<IEnumerable<ChangeTrackingRecord<T>>>> PullAllAsync();
        Task<ResultMessage<IEnumerable<ChangeTrackingRecord<T>>>> PullChangesAsync(long version);
        Task<ResultMessage<TimeSpan>> GetRetentionTimeAsync();
        Task<ResultMessage<long>> GetMinimumValidVersion();
        Task<ResultMessage<ChangeTrackingStatus>> GetChangeTrackingStatus();
    }

}
