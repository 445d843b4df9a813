/*
 * Combines several ISyncSlave children into one. Each operation runs on every child in parallel
 * and their results are merged into one, while child status and data events are passed on through
 * the composite's own subjects. Status is never stored here: it is worked out again from the
 * children each time it is read or a child reports a change. The children array is fixed when the
 * composite is constructed.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

using Yummy.Sync;
using Yummy.Types;


namespace GalviVan.Sync
{
    /// <summary>Server sync capability - runs several syncers in parallel</summary>
    public class CompositeParallelSyncer : ISyncSlave
    {
        #region FIELDS
        Subject<SyncerStatus> statusChangedSubject = new Subject<SyncerStatus>();
        Subject<(ISyncSlave, SyncerStatus, string)> syncStatusChangedDetailedSubject = new Subject<(ISyncSlave, SyncerStatus, string)>();
        Subject<Type> dataChangedSubject = new Subject<Type>();
        ISyncSlave[] syncers;
        #endregion FIELDS

        #region CONSTRUCTOR
        public CompositeParallelSyncer(params ISyncSlave[] syncers)
        {
            // An empty array is rejected just like null, so the Min, First and All aggregates
            // below always have at least one child to work on.
            if (syncers == null || syncers.Length == 0) throw new ArgumentNullException();
            this.syncers = syncers;


            // load aggregators
            this.syncers.Select(a => a.SyncStatusChanged.Subscribe(onSlaveStatusChanged)).ToArray();
            // ToArray forces each lazy Select to run, so the three subscriptions to every child
            // are made here in the constructor; the subscription handles are not kept.
            this.syncers.Select(a => a.SyncStatusChangedDetailed.Subscribe(OnSlaveStatusChangedDetailed)).ToArray();
            this.syncers.Select(a => a.DataChanged.Subscribe(onSlaveDataChanged)).ToArray();
        }
        #endregion CONSTRUCTOR

        #region ISyncSlave Members
        public IObservable<SyncerStatus> SyncStatusChanged { get { return statusChangedSubject.AsObservable(); } }
        public IObservable<(ISyncSlave, SyncerStatus, string)> SyncStatusChangedDetailed { get { return syncStatusChangedDetailedSubject.AsObservable(); } }
        public IObservable<Type> DataChanged { get { return dataChangedSubject.AsObservable(); } }
        public SyncerStatus SyncroStatus { get { return getStatus(); } }
        /// <summary>
        /// One child needing a permanent connection is enough; the two timing values take the
        /// smallest child value, e.g. refresh periods of 5 and 15 minutes give 5.
        /// </summary>
        public bool RequiresPermanentConnection { get { return syncers.Any(s => s.RequiresPermanentConnection == true); } }
        public TimeSpan RefreshPeriod { get { return syncers.Min(s => s.RefreshPeriod); } }
        public TimeSpan MaxTimeOffline { get { return syncers.Min(s => s.MaxTimeOffline); } }
        public string Title => "";
        public async Task<DateTimeOffset?> GetLastSyncTime()
        {
            // Asks every child at once; the result is null only when no child has a sync time,
            // otherwise it is the earliest one, e.g. 10:00, null and 12:00 give 10:00.
            var list = await Task.WhenAll(syncers.Select(a => a.GetLastSyncTime()).ToArray()); 
            if(list.All(a => !a.HasValue))
            {
                return null;
            }
            DateTimeOffset latest =  list.Where(a => a.HasValue).Min(a => a.Value);
            return latest;
        }
        public async Task<ResultMessage> HardReset()
        {
            // All three calls that go out to every child share this pattern: every child runs to
            // completion, the first failure in array order is returned, and if all succeed the
            // first child's result stands for all of them.
            var results = await Task.WhenAll(syncers.Select(a => a.HardReset()).ToArray());
            var fail = results.FirstOrDefault(a => !a.Success);
            if(fail != null) return fail;
            return results.First();
        }
        public async Task<ResultMessage> PullAll()
        {
            var results = await Task.WhenAll(syncers.Select(a => a.PullAll()).ToArray());
            var fail = results.FirstOrDefault(a => !a.Success);
            if(fail != null) return fail;
            return results.First();
        }
        public async Task<ResultMessage> PullChanges()
        {
            var results = await Task.WhenAll(syncers.Select(a => a.PullChanges()).ToArray());
            var fail = results.FirstOrDefault(a => !a.Success);
            if(fail != null) return fail;
            return results.First();
        }

        #endregion ISyncSlave Members

        #region HELPER METHODS
        void onSlaveStatusChanged(SyncerStatus status)
        {
            // The status the child sent is ignored and the combined status is worked out again, so
            // a value is emitted even when it has not changed.
            var computed = getStatus();
            this.statusChangedSubject.OnNext(computed);
        }
        void OnSlaveStatusChangedDetailed((ISyncSlave, SyncerStatus, string) request)
        {
            // The tuple is forwarded unchanged, so listeners see which child changed, not the
            // composite.
            this.syncStatusChangedDetailedSubject.OnNext(request);
        }
        SyncerStatus getStatus()
        {
            // Idle needs every child idle; then NotInitialized beats ReadyToSync, then Error, and
            // any other mix reads as Syncing.
            if(syncers.All(a => a.SyncroStatus == SyncerStatus.Idle)) return SyncerStatus.Idle;
            if(syncers.Any(a => a.SyncroStatus == SyncerStatus.NotInitialized)) return SyncerStatus.NotInitialized;
            if(syncers.Any(a => a.SyncroStatus == SyncerStatus.ReadyToSync)) return SyncerStatus.ReadyToSync;
            // e.g. Idle with Error gives Error, while Idle with Syncing falls through to Syncing.
            if(syncers.Any(a => a.SyncroStatus == SyncerStatus.Error)) return SyncerStatus.Error;
            return SyncerStatus.Syncing; 
        }

        void onSlaveDataChanged(Type changed)
        {
            this.dataChangedSubject.OnNext(changed);
        }

        public Task RefreshStatus()
        {
            // Each child updates its own status, and any change reaches this composite through the
            // subscriptions made in the constructor.
            return Task.WhenAll(syncers.Select(a => a.RefreshStatus()).ToArray());
        }
        #endregion HELPER METHODS
    }
}
