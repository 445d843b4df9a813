using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Nito.AsyncEx;
using GalviVan.App;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Sync
{
    /// <summary>
    /// So ISyncMaster is your standard sync master
    /// - Runs syncers in parallel
    /// - Central status variable for overall sync and detailed for each sync
    /// - PullChanges does pull for changes from server
    /// - Hard reset clears data but keeps previous data that wasn't synced to server
    /// </summary>
    public class SyncMasterFMS : ISyncMaster, IDisposable
    {
        IEnumerable<ISyncSlave> syncers;
        readonly ConnectionManager connectionManager;
        DateTime lastConnectionsCheck;
        AsyncLock mutex = new AsyncLock();
        CancellationToken token;
        CancellationTokenSource source;
        public IEnumerable<ISyncSlave> Syncers => syncers;
        
        // subscriber lists to unsubscribe
        List<IDisposable> subs = new List<IDisposable>();
        // subject subscribers
        Subject<SyncerStatus> syncStatusChangedSubject = new Subject<SyncerStatus>();
        Subject<(ISyncSlave syncer, SyncerStatus status, string message)> syncStatusChangedDetailedSubject = new Subject<(ISyncSlave syncer, SyncerStatus status, string message)>();
        Subject<Type> dataChangedSubject = new Subject<Type>();
        /// <summary>
        /// Gets an observable which emits when the overall sync engine's status changed
        /// </summary>
        public IObservable<SyncerStatus> SyncStatusChanged => syncStatusChangedSubject.AsObservable();
        /// <summary>
        /// Gets an observable which emits when one of the internal syncers has a status changed event. 
        /// Returns a (syncer * status * message) tuple.
        /// </summary>
        public IObservable<(ISyncSlave, SyncerStatus, string)> SyncStatusChangedDetailed => syncStatusChangedDetailedSubject.AsObservable();
        /// <summary>
        /// Gets an observable which emits when data has been changed, returning the type
        /// of data changed
        /// </summary>
        public IObservable<Type> DataChanged => dataChangedSubject.AsObservable();
        /// <summary>
        /// Gets the current sync status from all syncers
        /// If all are up to date - returns up to date
        /// Else if any are in progress - return in progress
        /// Else if any are in crisis - returns crisis
        /// Else if any are out of date - returns out of date
        /// Else - still busy
        /// </summary>
        /// <value>The sync status.</value>
        public SyncerStatus SyncStatus => getStatus();
        /// <summary>
        /// The syncro master has been triggered to stop syncing
        /// </summary>
        /// <returns></returns>
        public async Task StopSyncer()
        {
            if (source != null)
            {
                source.Cancel();
                source.Dispose();
                source = null;
            }
        }


        /// <summary>
        /// Construct a sync master to coordinate syncing across all syncers - one syncer for each type of data
        /// </summary>
        /// <returns>The syncers.</returns>
        public SyncMasterFMS(IEnumerable<ISyncSlave> syncers, ConnectionManager connectionManager)
        {
            this.syncers = syncers;
            this.connectionManager = connectionManager;
            // hook up events
            token = new CancellationToken();
            // Each syncer's three streams are forwarded through this object's subjects, so
            // subscribers see one combined feed; the handles are kept in subs so Dispose can
            // detach them.
            foreach (var a in syncers)
            {
                subs.Add(a.SyncStatusChanged.Subscribe(SlaveStatusChangedHandler));
                subs.Add(a.SyncStatusChangedDetailed.Subscribe(SlaveStatusChangedDetailedHandler));
                subs.Add(a.DataChanged.Subscribe(DataChangedHandler));
            }
            // The result is thrown away; subs is already a List, so all subscriptions exist before
            // this line.
            subs.ToArray(); // forces evaluation
            // Starts the ten-minute connection check clock from construction time, so the first
            // background loop does not check connections at once.
            lastConnectionsCheck = DateTime.Now;
        }

        Task<ResultMessage> hardResetTask;
        /// <summary>
        /// Client only method - hard reset the database.
        /// NOTE - it will leave data on the client that hasn't been synced to the server.
        /// This if quite useful so servers can upload new data that will remain in 
        /// the database to be pushed to the server (e.g. create a new store)
        /// 
        /// It can be run several times in parallel without stressing out,
        /// so an advert can be placed asking the user to "reset" without
        /// damning the app to death 
        /// </summary>
        /// <returns>The hard reset.</returns>
        public async Task<ResultMessage> HardReset()
        {
            // A running pull is awaited first so a reset never clears data while a pull is writing
            // it.
            Task<ResultMessage> action = null;
            using (await mutex.LockAsync())
            {
                // The lock is released before awaiting the pull, since the pull's own finally
                // block takes the same lock to clear pullChangesTask and would otherwise wait
                // forever.
                if (pullChangesTask != null)
                    action = pullChangesTask;
            }
            if (action != null)
                await action;
            using (await mutex.LockAsync())
            {
                // Concurrent callers share one reset task; only the first caller starts it, and
                // later callers await the same result.
                if (hardResetTask == null)
                {
                    var pendingPull = pullChangesTask;
                    hardResetTask = Task.Run(async () => 
                    {
                        try
                        {
                            if (pendingPull != null)
                                await pendingPull;
                            // An exception from a syncer is not caught here, so it reaches the
                            // callers awaiting this reset.
                            var results = await Task.WhenAll(syncers.Select(a => a.HardReset()));
                            var fail = results.FirstOrDefault(a => !a.Success);
                            if (fail != null)
                                return fail;
                            // With an empty syncer list First throws; otherwise, when all succeed, the
                            // first syncer's result stands for the whole run.
                            return results.First();
                        }
                        finally
                        {
                            // Clearing the field under the lock lets the next HardReset start a fresh
                            // reset instead of reusing this finished task.
                            using (await mutex.LockAsync())
                                hardResetTask = null;
                        }
                    });
                }
                action = hardResetTask;
            }
            // Awaited outside the lock, because the task itself needs the lock to clear
            // hardResetTask when it finishes.
            return await action;
        }

        /// <summary>
        /// PullChanges falls back to a full pull when one is needed, so both entry points share its
        /// single-run guarding.
        /// </summary>
        public async Task<ResultMessage> PullAll()
        {
            // pull changes is all you need, because it pulls all if it has to
            return await PullChanges();
        }

        Task<ResultMessage> pullChangesTask;
        /// <summary>
        /// Client only method - pulls all changes from all syncers from the server.
        /// Multiple calls to this will only run once in total
        /// </summary>
        /// <returns>The changes.</returns>
        public async Task<ResultMessage> PullChanges()
        {
            Task<ResultMessage> action = null;
            using (await mutex.LockAsync())
            {
                // Mirrors HardReset: a pending reset finishes before any pull starts, and the lock
                // is not held while waiting.
                if (hardResetTask != null)
                    action = hardResetTask;
            }
            if (action != null)
                await action;
            using (await mutex.LockAsync())
            {
                // Repeated calls while a pull is running join the same task, so many callers cause
                // only one round trip per syncer.
                if (pullChangesTask == null)
                {
                    pullChangesTask = doPullChangesAsync();
                }
                action = pullChangesTask;
            }
            return await action;
        }

        async Task<ResultMessage> doPullChangesAsync()
        {
            var pendingReset = hardResetTask;
            try
            {
                if (pendingReset != null)
                    await pendingReset;
                // All syncers pull in parallel; the first failing result is returned, and
                // exceptions become a Fail result instead of propagating.
                var results = await Task.WhenAll(syncers.Select(a => a.PullChanges()));
                var fail = results.FirstOrDefault(a => !a.Success);
                if (fail != null)
                    return fail;
                return results.First();
            }
            catch (Exception e)
            {
                return ResultMessage.Fail(e.Message);
            }
            finally
            {
                // The finally block always clears the shared task, even on failure, so a failed
                // pull does not block later pulls.
                using (await mutex.LockAsync())
                    pullChangesTask = null;
            }
        }

        /// <summary>
        /// Keeps syncers updated.
        /// Call from a thread when you want to always sync in the background
        /// </summary>
        /// <returns>The syncers updated.</returns>
        public async Task KeepSyncersUpdated()
        {
            // The loop waits for the shortest refresh period of any syncer; Min throws on an empty
            // syncer list.
            TimeSpan minRefresh = syncers.Min(a => a.RefreshPeriod);
            if (source != null)
                source.Dispose();
            // A second call replaces the source, so StopSyncer only cancels the newest loop; an
            // older loop may still hold a disposed token.
            source = new CancellationTokenSource();
            token = source.Token;
            while (!token.IsCancellationRequested)
            {
                // Connections are revalidated at most every ten minutes, however short the refresh
                // period is.
                if (DateTime.Now - lastConnectionsCheck > TimeSpan.FromMinutes(10))
                {
                    await connectionManager.EnsureValidConnections();
                    lastConnectionsCheck = DateTime.Now;
                }
                await PullChanges();
                // Task.Delay throws TaskCanceledException when StopSyncer cancels, so the task
                // ends faulted or cancelled instead of returning normally.
                await Task.Delay(minRefresh, token);
            }
        }

        SyncerStatus getStatus()
        {
            // Order matters: Syncing outranks Crisis, which outranks OutOfDate. All returns true
            // on an empty list, so no syncers reads as UpToDate.
            if (syncers.All(a => a.SyncroStatus == SyncerStatus.UpToDate))
                return SyncerStatus.UpToDate;
            if (syncers.Any(a => a.SyncroStatus == SyncerStatus.Syncing))
                return SyncerStatus.Syncing;
            if (syncers.Any(a => a.SyncroStatus == SyncerStatus.Crisis))
                return SyncerStatus.Crisis;
            if (syncers.Any(a => a.SyncroStatus == SyncerStatus.OutOfDate))
                return SyncerStatus.OutOfDate;
            // Reached when no syncer is UpToDate, Syncing, Crisis or OutOfDate (for example
            // NotConnected), and reported as Syncing.
            return SyncerStatus.Syncing;
        }

        void SlaveStatusChangedHandler(SyncerStatus status)
        {
            // Whichever syncer changed, the overall status is recomputed from all of them instead
            // of forwarding the single value.
            syncStatusChangedSubject.OnNext(getStatus());
        }

        void SlaveStatusChangedDetailedHandler((ISyncSlave syncer, SyncerStatus status, string message) response)
        {
            syncStatusChangedDetailedSubject.OnNext(response);
        }

        void DataChangedHandler(Type dataTypeChanged)
        {
            dataChangedSubject.OnNext(dataTypeChanged);
        }

        #region IDisposable Support

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Releases all resource used by the <see cref="T:GalviVan.Sync.SyncMasterFMS"/> object.
        /// </summary>
        /// <remarks>Call <see cref="Dispose"/> when you are finished using the
        /// <see cref="T:GalviVan.Sync.SyncMasterFMS"/>. The <see cref="Dispose"/> method leaves the
        /// <see cref="T:GalviVan.Sync.SyncMasterFMS"/> in an unusable state. After calling
        /// <see cref="Dispose"/>, you must release all references to the
        /// <see cref="T:GalviVan.Sync.SyncMasterFMS"/> so the garbage collector can reclaim the memory that the
        /// <see cref="T:GalviVan.Sync.SyncMasterFMS"/> was occupying.</remarks>
        public void Dispose()
        {
            // Repeated calls do nothing; subjects are completed only once.
            if (IsDisposed == true) return;
            // unsubscribe to events
            if (subs != null)
            {
                // Subscriptions are detached before the subjects are disposed, so a late syncer
                // event cannot reach a disposed subject.
                foreach (var a in subs)
                    a.Dispose();
                subs.Clear();
            }
            // dispose observables
            if (syncStatusChangedSubject != null)
                syncStatusChangedSubject.Dispose();
            if (syncStatusChangedDetailedSubject != null)
                syncStatusChangedDetailedSubject.Dispose();
            if (dataChangedSubject != null)
                dataChangedSubject.Dispose();
            IsDisposed = true;
        }
        #endregion
    }
}
