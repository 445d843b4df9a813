/*
 * Coordinates a set of sync slaves as one unit. HardReset, PullAll and PullChanges run on every
 * slave at once and fold the results into one. KeepSyncersUpdated starts a polling loop per slave,
 * and StopSyncer ends the loops through a shared CancellationTokenSource. The slaves' status and
 * data-change events are merged into this class's own observables. All loops share one AsyncLock
 * and a timestamp, so the connection check runs at most once per ten-minute window across all
 * slaves.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

using GalviVan.App;
using Yummy.Sync;
using Yummy.Types;

using Nito.AsyncEx;

namespace GalviVan.Sync
{
    public class SyncMaster : ISyncMaster, IDisposable
    {
        public IEnumerable<ISyncSlave> Syncers => syncers;

        public IObservable<SyncerStatus> SyncStatusChanged => syncStatusChangedSubject.AsObservable();
        public IObservable<(ISyncSlave, SyncerStatus, string)> SyncStatusChangedDetailed => syncStatusChangedDetailedSubject.AsObservable();
        public IObservable<Type> DataChanged => dataChangedSubject.AsObservable();

        public SyncerStatus SyncStatus => getStatus();

        /// <summary>
        /// Serializes the connection check in KeepUpdated so concurrent slave loops neither run
        /// EnsureValidConnections together nor race on lastConnectionsCheck.
        /// </summary>
        readonly AsyncLock mutex = new AsyncLock();

        private IEnumerable<ISyncSlave> syncers;
        readonly ConnectionManager connectionManager;

        List<IDisposable> subs = new List<IDisposable>();
        Subject<SyncerStatus> syncStatusChangedSubject = new Subject<SyncerStatus>();
        Subject<(ISyncSlave, SyncerStatus, string)> syncStatusChangedDetailedSubject = new Subject<(ISyncSlave, SyncerStatus, string)>();
        Subject<Type> dataChangedSubject = new Subject<Type>();

        DateTime lastConnectionsCheck;

        public SyncMaster(IEnumerable<ISyncSlave> syncers, ConnectionManager connectionManager)
        {
            this.syncers = syncers;
            this.connectionManager = connectionManager;

            token = new CancellationToken();

            foreach (var syncer in syncers)
            {
                subs.Add(syncer.SyncStatusChanged.Subscribe(SlaveStatusChangedHandler));
                subs.Add(syncer.SyncStatusChangedDetailed.Subscribe(SlaveStatusChangedDetailedHandler));
                subs.Add(syncer.DataChanged.Subscribe(DataChangedHandler));
            }

            // Starting the clock here means the first connection check waits ten minutes instead
            // of running on the first loop pass.
            lastConnectionsCheck = DateTime.Now;
        }

        #region Dispose

        public bool IsDisposed { get; private set; }

        #endregion

        #region Methods

        public async Task<ResultMessage> HardReset()
        {
            // WhenAll waits for every slave, so one failing slave does not stop the others; a
            // slave that throws rather than returning a failed result makes the await throw.
            var results = await Task.WhenAll(this.syncers.Select(a => a.HardReset()));

            // We consider the combined operation a success only if all sync slave operations pass
            var firstBad = results.FirstOrDefault(a => !a.Success);
            // The first failure in slave order wins, e.g. results Success, Fail A, Fail B return
            // Fail A and B is dropped; with no slaves, First throws InvalidOperationException.
            if (firstBad != null) return firstBad;

            // If they are all good we can pass back a good result
            return results.First();
        }

        public async Task<ResultMessage> PullAll()
        {
            var results = await Task.WhenAll(this.syncers.Select(a => a.PullAll()));

            // We consider the combined operation a success only if all sync slave operations pass
            var firstBad = results.FirstOrDefault(a => !a.Success);
            if (firstBad != null) return firstBad;

            // If they are all good we can pass back a good result
            return results.First();
        }

        public async Task<ResultMessage> PullChanges()
        {
            var results = await Task.WhenAll(this.syncers.Select(a => a.PullChanges()));

            // We consider the combined operation a success only if all sync slave operations pass
            var firstBad = results.FirstOrDefault(a => !a.Success);
            if (firstBad != null) return firstBad;

            // If they are all good we can pass back a good result
            return results.First();
        }

        #endregion

        #region Run Loop

        public async Task KeepSyncersUpdated()
        {
            var tasks = new List<Task>();

            if (source != null)
            {
                source.Dispose();
            }

            source = new CancellationTokenSource();
            token = source.Token;
            foreach (var syncer in syncers)
            {
                tasks.Add(KeepUpdated(syncer));
            }
            await Task.WhenAll(tasks.ToArray());
        }

        CancellationToken token;
        CancellationTokenSource? source;

        /// <summary>
        /// Each pass waits the slave's RefreshPeriod, checks connections if due, then pulls
        /// changes. A cancel during the delay makes Task.Delay throw TaskCanceledException, which
        /// ends the loop and surfaces from the await in KeepSyncersUpdated.
        /// </summary>
        async Task KeepUpdated(ISyncSlave syncer)
        {
            while (!this.token.IsCancellationRequested)
            {
                await Task.Delay(syncer.RefreshPeriod, this.token);

                using (await mutex.LockAsync())
                {
                    // E.g. with the last check at minute 0, a loop waking at minute 10.5 runs the
                    // check and resets the stamp, so loops waking just after see a small gap and
                    // skip it.
                    if ((DateTime.Now - lastConnectionsCheck).TotalMinutes > 10)
                    {
                        await connectionManager.EnsureValidConnections();
                        lastConnectionsCheck = DateTime.Now;
                    }
                }

                // Checked again because cancellation can arrive while waiting on the lock or the
                // connection check, and a pull should not start after StopSyncer.
                if (this.token.IsCancellationRequested) break;

                await syncer.PullChanges();
            }
        }

        #endregion

        #region Helpers

        private SyncerStatus getStatus()
        {
            // Order settles mixed states: all Synced gives Synced, otherwise any Syncing beats
            // Error and Warning, e.g. one Error plus one Syncing reports Syncing. An empty slave
            // set reports Synced because All is true on empty, and a mix matching no rule reports
            // Syncing.
            if (syncers.All(a => a.SyncroStatus == SyncerStatus.Synced)) return SyncerStatus.Synced;
            if (syncers.Any(a => a.SyncroStatus == SyncerStatus.Syncing)) return SyncerStatus.Syncing;
            if (syncers.Any(a => a.SyncroStatus == SyncerStatus.Error)) return SyncerStatus.Error;
            if (syncers.Any(a => a.SyncroStatus == SyncerStatus.Warning)) return SyncerStatus.Warning;
            return SyncerStatus.Syncing;
        }

        private void SlaveStatusChangedHandler(SyncerStatus status)
        {
            // The slave's own status is ignored and the aggregate is recomputed, so subscribers
            // always receive the combined state.
            syncStatusChangedSubject.OnNext(getStatus());
        }

        private void SlaveStatusChangedDetailedHandler((ISyncSlave, SyncerStatus, string) response)
        {
            syncStatusChangedDetailedSubject.OnNext(response);
        }

        private void DataChangedHandler(Type dataTypeChanged)
        {
            dataChangedSubject.OnNext(dataTypeChanged);
        }

        public async Task StopSyncer()
        {
            if (source != null)
            {
                // Cancel wakes any pending Task.Delay in the loops; nulling the source makes a
                // later call do nothing until KeepSyncersUpdated creates a new one.
                source.Cancel();
                source.Dispose();
                source = null;
            }
        }
        #endregion
        public void Dispose()
        {
            if (IsDisposed) return;

            if (subs != null)
            {
                // Subscriptions are released first so no slave event reaches a subject after it is
                // disposed.
                foreach (var sub in subs) sub.Dispose();
                subs.Clear();
            }
            syncStatusChangedSubject?.Dispose();
            syncStatusChangedDetailedSubject?.Dispose();
            dataChangedSubject?.Dispose();

            IsDisposed = true;
        }

    }

}
