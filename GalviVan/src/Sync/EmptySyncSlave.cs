/*
 * Implements ISyncSlave with fixed timing settings and results that always succeed. Pulls simulate
 * work by setting the status to busy, waiting a random time and then setting it to success. Each
 * status assignment goes through the SyncroStatus setter, which pushes the value to
 * SyncStatusChanged subscribers.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Sync
{
    public class EmptySyncSlave : ISyncSlave
    {
        public EmptySyncSlave()
        {
        }

        Subject<SyncerStatus> statusChangedSubject = new Subject<SyncerStatus>();
        Subject<(ISyncSlave, SyncerStatus, string)> syncStatusChangedDetailedSubject = new Subject<(ISyncSlave, SyncerStatus, string)>();
        Subject<Type> dataChangedSubject = new Subject<Type>();

        /// <summary>
        /// The status starts as Error until the first pull finishes. Before that, a composite
        /// holding this slave reports Error unless another child is busy.
        /// </summary>
        private SyncerStatus syncroStatus = SyncerStatus.Error;
        public IObservable<SyncerStatus> SyncStatusChanged => statusChangedSubject.AsObservable();

        public IObservable<(ISyncSlave, SyncerStatus, string)> SyncStatusChangedDetailed => syncStatusChangedDetailedSubject.AsObservable();

        public IObservable<Type> DataChanged => dataChangedSubject.AsObservable();

        public SyncerStatus SyncroStatus
        {
            get => syncroStatus;
            // Every assignment is emitted, even one that repeats the current value.
            private set
            {
                syncroStatus = value;
                statusChangedSubject.OnNext(value);
            }
        }

        public bool RequiresPermanentConnection => false;

        public bool CanWorkWithoutSync => false;

        public TimeSpan RefreshPeriod => TimeSpan.FromMinutes(5);

        public TimeSpan MaxTimeOffline => TimeSpan.FromDays(30);

        public string Title => "Mock syncer";

        public async Task<DateTimeOffset?> GetLastSyncTime()
        {
            // The current time is reported on every call.
            return DateTimeOffset.Now;
        }

        public async Task<ResultMessage> HardReset()
        {
            return ResultMessage.EmptySuccess;
        }

        public async Task<ResultMessage> PullAll()
        {
            // Next(10000) yields 0 to 9999 ms, so a full pull takes under ten seconds. The busy
            // status is emitted before the wait and success after it.
            var timeToSync = new Random().Next(10000);
            SyncroStatus = SyncerStatus.SlaveBusy;
            await Task.Delay(timeToSync);
            SyncroStatus = SyncerStatus.Success;
            return ResultMessage.EmptySuccess;
        }

        public async Task<ResultMessage> PullChanges()
        {
            // Same pattern, with a delay of 0 to 2999 ms.
            var timeToSync = new Random().Next(3000);
            SyncroStatus = SyncerStatus.SlaveBusy;
            await Task.Delay(timeToSync);
            SyncroStatus = SyncerStatus.Success;
            return ResultMessage.EmptySuccess;
        }

        public Task RefreshStatus()
        {
            return Task.CompletedTask;
        }
    }
}
