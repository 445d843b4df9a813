/*
 * Combines several sync slaves into one ISyncSlave. The constructor subscribes to each child's
 * three event streams. Status changes are recomputed into one aggregate status, detailed messages
 * are re-tagged with this composite as sender, and changed data types pass straight through. Pulls
 * run the children one by one and stop at the first failure, while hard reset, last-sync lookup
 * and status refresh run them all concurrently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Sync
{
    public class CompositeSequentialSyncer : ISyncSlave
    {
        public CompositeSequentialSyncer(string title, params ISyncSlave[] syncers)
        {
            // Both null and empty input are rejected, so First in HardReset and Min in the timing
            // properties always have at least one child to read.
            if (syncers == null || syncers.Length == 0)
            {
                throw new ArgumentNullException();
            }
            Title = title;
            this.syncers = syncers;
            // ToArray forces the lazy Select, so each subscription is made here; the returned
            // subscriptions are not kept.
            this.syncers
                .Select(a => a.SyncStatusChanged.Subscribe(onSlaveStatusChanged))
                .ToArray();

            this.syncers
                .Select(a => a.SyncStatusChangedDetailed.Subscribe(OnSlaveStatusChangedDetailed))
                .ToArray();

            this.syncers
                .Select(a => a.DataChanged.Subscribe(onSlaveDataChanged))
                .ToArray();
        }

        public IObservable<SyncerStatus> SyncStatusChanged => statusChangedSubject.AsObservable();

        public IObservable<(ISyncSlave, SyncerStatus, string)> SyncStatusChangedDetailed => syncStatusChangedDetailedSubject.AsObservable();

        public IObservable<Type> DataChanged => dataChangedSubject.AsObservable();

        public SyncerStatus SyncroStatus => getStatus();
        
        public bool RequiresPermanentConnection => syncers.Any(s => s.RequiresPermanentConnection);

        /// <summary>
        /// The shortest child value wins: children with 5 and 15 minutes give 5 minutes.
        /// </summary>
        public TimeSpan RefreshPeriod => syncers.Min(s => s.RefreshPeriod);

        public TimeSpan MaxTimeOffline => syncers.Min(s => s.MaxTimeOffline);

        public string Title { get; private set; }

        Subject<SyncerStatus> statusChangedSubject = new Subject<SyncerStatus>();
        Subject<(ISyncSlave sender, SyncerStatus status, string message)> syncStatusChangedDetailedSubject = new Subject<(ISyncSlave sender, SyncerStatus status, string message)>();
        Subject<Type> dataChangedSubject = new Subject<Type>();

        public IEnumerable<ISyncSlave> Syncers => syncers;

        private readonly ISyncSlave[] syncers;

        public async Task<DateTimeOffset?> GetLastSyncTime()
        {
            // All children are queried concurrently and the earliest known time is returned, so T,
            // none and T minus one hour give T minus one hour; the result is null only when no
            // child reports a time.
            var lastSyncDates = await Task.WhenAll(syncers.Select(a => a.GetLastSyncTime()).ToArray());
            if (lastSyncDates.All(a => !a.HasValue))
                return null;
            return lastSyncDates.Where(a => a.HasValue).Min(a => a.Value);
        }

        public async Task<ResultMessage> HardReset()
        {
            // Every reset is awaited. The first failure in child order is returned; otherwise the
            // first child's result is returned.
            var results = await Task.WhenAll(syncers.Select(a => a.HardReset()));
            var resultFailed = results.FirstOrDefault(a => !a.Success);
            if (resultFailed != null)
            {
                return resultFailed;
            }
            return results.First();
        }

        public async Task<ResultMessage> PullAll()
        {
            // Each child is awaited before the next starts, so a failure leaves later children
            // unpulled.
            foreach (var syncer in syncers)
            {
                var result = await syncer.PullAll();
                if (!result.Success)
                {
                    return result;
                }
            }
            return ResultMessage.EmptySuccess;
        }

        public async Task<ResultMessage> PullChanges()
        {
            foreach (var syncer in syncers)
            {
                var result = await syncer.PullChanges();
                if (!result.Success)
                {
                    return result;
                }
            }
            return ResultMessage.EmptySuccess;
        }

        /// <summary>
        /// The reported child status is ignored and the aggregate is recomputed from every child's
        /// current status.
        /// </summary>
        void onSlaveStatusChanged(SyncerStatus status)
        {
            var allStatus = getStatus();
            statusChangedSubject.OnNext(allStatus);
        }

        /// <summary>
        /// Only the child's message is kept; the sender becomes this composite and the status
        /// becomes the aggregate.
        /// </summary>
        private void OnSlaveStatusChangedDetailed((ISyncSlave sender, SyncerStatus status, string message) request)
        {
            var allStatus = getStatus();
            syncStatusChangedDetailedSubject.OnNext((this, allStatus, request.message));
        }

        /// <summary>
        /// The checks run in a fixed order: all Success, then any SlaveBusy, then Error, then
        /// Offline. So {Success, Error, SlaveBusy} gives SlaveBusy, {Success, Offline} gives
        /// Offline, and any other mix falls through to SlaveBusy.
        /// </summary>
        SyncerStatus getStatus()
        {
            if (syncers.All(a => a.SyncroStatus == SyncerStatus.Success))
            {
                return SyncerStatus.Success;
            }
            if (syncers.Any(a => a.SyncroStatus == SyncerStatus.SlaveBusy))
            {
                return SyncerStatus.SlaveBusy;
            }
            if (syncers.Any(a => a.SyncroStatus == SyncerStatus.Error))
            {
                return SyncerStatus.Error;
            }
            if (syncers.Any(a => a.SyncroStatus == SyncerStatus.Offline))
            {
                return SyncerStatus.Offline;
            }
            return SyncerStatus.SlaveBusy;
        }


        void onSlaveDataChanged(Type changed)
        {
            dataChangedSubject.OnNext(changed);
        }

        public Task RefreshStatus()
        {
            return Task.WhenAll(syncers.Select(a => a.RefreshStatus()));
        }
    }
}
