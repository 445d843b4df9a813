using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Sync
{
    /// <summary>
    /// A syncer for a single data set, run by ISyncMaster.
    /// </summary>
    public interface ISyncSlave
    {
        IObservable<SyncerStatus> SyncStatusChanged { get; }

        IObservable<(ISyncSlave, SyncerStatus, string)> SyncStatusChangedDetailed { get; }

        IObservable<Type> DataChanged { get; }

        /// <summary>
        /// This syncer's current status; the master reports its own status separately.
        /// </summary>
        SyncerStatus SyncroStatus { get; }
        bool RequiresPermanentConnection { get; }
        /// <summary>
        /// How often this syncer refreshes.
        /// </summary>
        TimeSpan RefreshPeriod { get; }

        /// <summary>
        /// DateTime.MinValue = always present and therefore should never be called. <br />
        /// TimeSpan.Zero = DateTime.MaxValue = never called
        /// </summary>
        TimeSpan MaxTimeOffline { get; }

        string Title { get; }
        Task<ResultMessage> PullAll();
        Task<ResultMessage> PullChanges();
        Task<ResultMessage> HardReset();

        /// <summary>
        /// MaxValue = removes old table, always available, all should have an old table,  	
        /// MinValue = very old table, always available,
        /// Null = Two failed attempts. 
        /// </summary>
        /// <returns></returns>
        Task<DateTimeOffset?> GetLastSyncTime();

        /// <summary>
        /// Re-evaluates the status without pulling data.
        /// </summary>
        Task RefreshStatus();
    }
}
