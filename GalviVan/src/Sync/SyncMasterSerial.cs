using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using GalviVan.App;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Sync
{
    /// <summary>
    /// So ISyncMaster is your standard sync master
    /// - Runs syncers one after another
    /// - Central status variable for overall sync and detailed for each sync
    /// - PullAll does the first run ever
    /// - PullChanges does pull for changes from server
    /// - Hard reset clears data but keeps previous data that wasn't synced to server
    /// </summary>
    public class SyncMasterSerial : ISyncMaster, IDisposable
    {
        IEnumerable<ISyncSlave> syncers;
        readonly ConnectionManager connectionManager;
        DateTime lastConnectionsCheck;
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
        public SyncMasterSerial(IEnumerable<ISyncSlave> syncers, ConnectionManager connectionManager)
        {
            this.syncers = syncers;
            this.connectionManager = connectionManager;
            // hook up events
            token = new CancellationToken();
            foreach (var a in syncers)
            {
                subs.Add(a.SyncStatusChanged.Subscribe(SlaveStatusChangedHandler));
                subs.Add(a.SyncStatusChangedDetailed.Subscribe(SlaveStatusChangedDetailedHandler));
                subs.Add(a.DataChanged.Subscribe(DataChangedHandler));
            }
            // The result is discarded; subs is already a list, so every subscription was made in
            // the loop above.
            subs.ToArray(); // forces evaluation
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
            // Checked without a lock, so two callers racing here can both start a reset.
            if (hardResetTask == null)
            {
                hardResetTask = Task.Run(async () =>
                {
                    // Resets still run in parallel across syncers, even in the serial master.
                    var results = await Task.WhenAll(syncers.Select(a => a.HardReset()));
                    var fail = results.FirstOrDefault(a => !a.Success);
                    if (fail != null)
                        return fail;
                    return results.First();
                });
            }
            // The field is cleared once the reset finishes, so a later call starts a new reset.
            var task = hardResetTask;
            try
            {
                return await task;
            }
            finally
            {
                if (hardResetTask == task)
                    hardResetTask = null;
            }
        }

        public async Task<ResultMessage> PullAll()
        {
            var results = new List<ResultMessage>();
            // Syncers are pulled strictly in order; a throwing syncer stops the loop and the
            // exception reaches the caller.
            foreach (var a in syncers)
            {
                results.Add(await a.PullAll());
            }
            var fail = results.FirstOrDefault(a => !a.Success);
            if (fail != null)
                return fail;
            // First throws on an empty syncer list; when all succeed, the first result is
            // returned.
            return results.First();
        }

        /// <summary>
        /// Client only method - pulls all changes from all syncers from the server.
        /// </summary>
        /// <returns>The changes.</returns>
        public async Task<ResultMessage> PullChanges()
        {
            var results = new List<ResultMessage>();
            foreach (var a in syncers)
            {
                // A failure does not stop later syncers; every syncer is pulled, and then the
                // first failure is reported.
                results.Add(await a.PullChanges());
            }
            var fail = results.FirstOrDefault(a => !a.Success);
            if (fail != null)
                return fail;
            return results.First();
        }

        /// <summary>
        /// Keeps syncers updated.
        /// Call from a thread when you want to always sync in the background
        /// </summary>
        /// <returns>The syncers updated.</returns>
        public async Task KeepSyncersUpdated()
        {
            // The shortest refresh period sets the loop pace; Min throws on an empty syncer list.
            TimeSpan minRefresh = syncers.Min(a => a.RefreshPeriod);
            if (source != null)
                source.Dispose();
            source = new CancellationTokenSource();
            token = source.Token;
            while (!token.IsCancellationRequested)
            {
                if (DateTime.Now - lastConnectionsCheck > TimeSpan.FromMinutes(10))
                {
                    await connectionManager.EnsureValidConnections();
                    lastConnectionsCheck = DateTime.Now;
                }
                // try to refresh all syncers 
                foreach (var a in syncers)
                {
                    await a.RefreshStatus();
                }
                // if anything looks like it needs an update, then run a pull changes
                foreach (var a in syncers)
                {
                    // Only syncers not UpToDate are pulled, which keeps a quiet cycle to status
                    // checks alone.
                    if (a.SyncroStatus != SyncerStatus.UpToDate)
                    {
                        await a.PullChanges();
                    }
                    // Cancellation is checked between syncers so StopSyncer takes effect without
                    // pulling the rest.
                    if (token.IsCancellationRequested)
                        break;
                }
                await Task.Delay(minRefresh, token);
            }
        }

        SyncerStatus getStatus()
        {
            if (syncers.All(a => a.SyncroStatus == SyncerStatus.UpToDate))
                return SyncerStatus.UpToDate;
            if (syncers.Any(a => a.SyncroStatus == SyncerStatus.Syncing))
                return SyncerStatus.Syncing;
            if (syncers.Any(a => a.SyncroStatus == SyncerStatus.Crisis))
                return SyncerStatus.Crisis;
            if (syncers.Any(a => a.SyncroStatus == SyncerStatus.OutOfDate))
                return SyncerStatus.OutOfDate;
            return SyncerStatus.Syncing;
        }

        void SlaveStatusChangedHandler(SyncerStatus status)
        {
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
        /// Releases all resource used by the <see cref="T:GalviVan.Sync.SyncMasterSerial"/> object.
        /// </summary>
        /// <remarks>Call <see cref="Dispose"/> when you are finished using the
        /// <see cref="T:GalviVan.Sync.SyncMasterSerial"/>. The <see cref="Dispose"/> method leaves the
        /// <see cref="T:GalviVan.Sync.SyncMasterSerial"/> in an unusable state. After calling
        /// <see cref="Dispose"/>, you must release all references to the
        /// <see cref="T:GalviVan.Sync.SyncMasterSerial"/> so the garbage collector can reclaim the memory that the
        /// <see cref="T:GalviVan.Sync.SyncMasterSerial"/> was occupying.</remarks>
        public void Dispose()
        {
            if (IsDisposed == true) return;
            // unsubscribe to events
            if (subs != null)
            {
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
