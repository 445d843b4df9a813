/*
 * Keeps a local datastore and memory store for one entity type filled with every record from a
 * trailing time window, replacing both wholesale on each pull instead of merging changes. PullAll
 * and PullChanges share one path: mark Downloading, read the server time, pull from the query,
 * then clear and refill the datastore, record the sync time, load the memory store and announce
 * the change. Status flows to subscribers through UpdateSyncStatus, and RefreshStatus compares the
 * local status with the remote one between pulls.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GalviVan.DataStore;
using Yummy.Logging;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Sync
{
    /// <summary>
    /// A syncer for timeframe-based entities. Pulls all records in instead of just the changes
    /// Please note that this syncer doesn't support upserting (yet)
    /// </summary>
    /// <param name="maxTimeOffline">Max time that the app is allowed to be offline</param>
    /// <param name="refreshPeriod">How often should the syncer sync with the server,
    /// so users don't have to initiate a sync manually</param>
    public class TimeframeSyncSlave<T, PK> : ISyncSlave
        where T : class
        where PK : IEquatable<PK>
    {
        private readonly ISeriousDatastore<T> store;
        private readonly ISeriousMemoryStore<T, PK> memstore;
        private readonly YummyWebApiClient webapi;
        private readonly ITimeframeQuery<T> query;
        private readonly ILoggerFacade logger;
        /// <summary>
        /// Each status change is pushed here, and the detailed subject below carries the same
        /// change together with the sender and a message.
        /// </summary>
        private readonly Subject<SyncerStatus> statusChangedSubject = new();

        private readonly Subject<(ISyncSlave, SyncerStatus, string)> syncStatusChangedDetailedSubject = new();

        private readonly Subject<Type> dataChangedSubject = new();
        private SyncerStatus syncroStatus = SyncerStatus.Offline;

        private TimeSpan refreshPeriod;

        private TimeSpan maxTimeOffline;

        private TimeSpan keepWindow;

        /// <summary>
        /// Caches the last successful sync time in memory; null makes GetLastSyncTime fall back to
        /// the datastore.
        /// </summary>
        private DateTimeOffset? lastSyncTime;
        public TimeframeSyncSlave(ISeriousDatastore<T> store, ISeriousMemoryStore<T, PK> memstore, YummyWebApiClient webApiClient, ITimeframeQuery<T> query, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, TimeSpan keepWindow, string title)
        {
            this.store = store;
            this.memstore = memstore;
            this.webapi = webApiClient;
            this.query = query;
            this.logger = logger;
            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
            this.keepWindow = keepWindow;

            // Set through the field, not the property, so subscribers are not told about
            // Initializing.
            syncroStatus = SyncerStatus.Initializing;

            Title = title;
        }
        public bool RequiresPermanentConnection
        {
            // Only an offline limit of exactly zero counts as needing a permanent connection; any
            // other span, positive or negative, does not.
            get { return maxTimeOffline.TotalMinutes == 0; }
        }

        public TimeSpan RefreshPeriod
        {
            get
            {
                return refreshPeriod;
            }
            set
            {
                refreshPeriod = value;
            }
        }
        public TimeSpan MaxTimeOffline
        {
            get
            {
                return maxTimeOffline;
            }
            private set
            {
                maxTimeOffline = value;
            }
        }

        public TimeSpan KeepWindow
        {
            get
            {
                return keepWindow;
            }
            private set
            {
                keepWindow = value;
            }
        }

        public string Title { get; }

        public IObservable<SyncerStatus> SyncStatusChanged => statusChangedSubject.AsObservable();
        public IObservable<(ISyncSlave, SyncerStatus, string)> SyncStatusChangedDetailed => syncStatusChangedDetailedSubject.AsObservable();
        public IObservable<Type> DataChanged => dataChangedSubject.AsObservable();
        public SyncerStatus SyncroStatus
        {
            get => syncroStatus;

            private set
            {
                syncroStatus = value;
                statusChangedSubject.OnNext(value);
            }
        }

        public async Task<DateTimeOffset?> GetLastSyncTime()
        {
            if (lastSyncTime.HasValue)
            {
                return lastSyncTime;
            }

            return await store.GetSyncTimeAsync();
        }

        public async Task<ResultMessage> HardReset()
        {
            lastSyncTime = null;
            await store.ClearSyncInfo();
            await store.ClearAsync();
            memstore.Clear();
            return ResultMessage.EmptySuccess;
        }

        public async Task<ResultMessage> PullAll()
        {
            // Downloading is announced before the server time is fetched, so RefreshStatus leaves
            // the status alone for the whole pull.
            UpdateSyncStatus(SyncerStatus.Downloading, SyncerStatus.Downloading.ToString());
            IEnumerable<T> things = null;
            // Server time is read once, before the download, and stored as the sync time only if
            // the whole pull succeeds; an exception from this call is not caught by the blocks
            // below.
            DateTimeOffset serverTime = await SyncUtil.GetCurrentServerTime(webapi);

            try
            {
                // The window is measured from the local clock, not the server time: with a
                // keepWindow of 30 days, records since 30 days before local now are requested.
                var result = query.PullSinceAsync(DateTimeOffset.Now.Add(-keepWindow));
                await Task.WhenAll(result);

                if (result.Result.Success)
                {
                    things = result.Result.Result.ToList();
                }
                else
                {
                    // On a failed result the remote status is worked out without an exception and
                    // published with the server's message; the stores are left untouched.
                    var status = await SyncUtil.WotsMyStatus(this, webapi, null);
                    UpdateSyncStatus(status, result.Result.Message);
                    return ResultMessage.Fail(result.Result.Message);
                }
            }
            catch (Exception e)
            {
                //Determine the remote status
                var status = await SyncUtil.WotsMyStatus(this, webapi, e);
                UpdateSyncStatus(status, e.Message);
                logger.Error(e);
                return ResultMessage.Fail(e.Message);
            }

            try
            {
                // The datastore is emptied before the insert, and the sync time, cached time and
                // memory store change only after the insert reports success.
                await store.ClearAsync();
                if (!await store.InsertManyAsync(things))
                {
                    throw new Exception($"Datastore insert failed");
                }

                await store.SetSyncTimeAsync(serverTime);
                lastSyncTime = serverTime;

                memstore.LoadAll(things);

                UpdateSyncStatus(SyncerStatus.Connected, "");
                // Subscribers get the entity type after every successful pull, even if no records
                // came back.
                dataChangedSubject.OnNext(typeof(T));
                return ResultMessage.EmptySuccess;
            }
            catch (Exception e)
            {
                //Determine the remote status
                var status = await SyncUtil.WotsMyStatus(this, webapi, e);
                UpdateSyncStatus(status, e.Message);
                logger.Error(e);
                return ResultMessage.Fail($"Failed to sync {typeof(T).FullName}: " + e.Message);
            }
        }

        public async Task<ResultMessage> PullChanges()
        {
            // With no change tracking here, a change pull is the same full replacement as PullAll.
            return await PullAll();
        }
        private void UpdateSyncStatus(SyncerStatus newStatus, string message = "")
        {

            SyncroStatus = newStatus;
            syncStatusChangedDetailedSubject.OnNext((this, newStatus, message));
        }

        /// <summary>
        /// Compares the current status of the syncer with that of the remote host.
        /// Pushes the result as a status update to subscribers
        /// Call this to detect if a connection has been restored or lost.
        /// </summary>
        public async Task RefreshStatus()
        {
            // A probe during a pull would overwrite Downloading, so the check is skipped until the
            // pull ends.
            if (syncroStatus == SyncerStatus.Downloading) return;

            var remoteStatus = await SyncUtil.WotsMyStatus(this, webapi);

            // Subscribers hear only real changes; an unchanged remote status sends nothing.
            if (syncroStatus == remoteStatus) return;

            UpdateSyncStatus(remoteStatus, "");
        }
    }
}
