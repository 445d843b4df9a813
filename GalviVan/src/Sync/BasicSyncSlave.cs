using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

using GalviVan.DataStore;
using Yummy.Logging;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Sync
{
    /// <summary>Syncs a collection with the cloudbase </summary>
    /// <typeparam name="T">Type of thing to sync</typeparam> 
    public class BasicSyncSlave<T, PK> : ISyncSlave where T : class where PK : IEquatable<PK>
    {
        #region FIELDS
        /// <summary>The database of synced objects</summary>
        readonly IBasicDatastore<T> store;
        /// <summary>The in-memory store of synced objects</summary>
        readonly IMemoryStore<T, PK> memstore;
        /// <summary>Provides access to the web api</summary>
        protected readonly YummyWebApiClient webapi;
        /// <summary>Provides the query to pull updates from the cloud</summary>
        protected readonly IBasicSyncQuery<T> query;
        /// <summary>Provides crash logging/breadcrumb services</summary>
        protected readonly ILoggerFacade logger;
        /// <summary>refresh period</summary>
        TimeSpan refreshPeriod;
        /// <summary>maximum time the collection may stay offline</summary>
        private TimeSpan maxTimeOffline;
        /// <summary>
        /// These subjects never complete, so subscribers stay attached for the life of the syncer.
        /// </summary>
        private Subject<SyncerStatus> statusChangedSubject = new Subject<SyncerStatus>();
        private Subject<(ISyncSlave, SyncerStatus, string)> syncStatusChangedDetailedSubject = new Subject<(ISyncSlave, SyncerStatus, string)>();
        private Subject<Type> dataChangedSubject = new Subject<Type>();

        /// <summary>The last recorded sync time in the store</summary>
        private DateTimeOffset? lastSyncTime;

        /// <summary>The current synchronization status</summary>
        SyncerStatus syncroStatus = SyncerStatus.NotInitialized;
        #endregion FIELDS

        public string Title { get; }

        #region CONSTRUCTOR
        /// <summary>Creates a change sync</summary>
        /// <param name="store">The backing store for the changelog</param>
        /// <param name="memstore">The in-memory store the collections</param>
        /// <param name="webApiClient">The web api interface</param>
        /// <param name="query">The cloud query used to sync</param>
        /// <param name="logger">The instance of the logging system</param>
        /// <param name="refreshPeriod">the default period between syncs of the object collection</param>
        public BasicSyncSlave(IBasicDatastore<T> store, IMemoryStore<T, PK> memstore, YummyWebApiClient webApiClient, IBasicSyncQuery<T> query, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string title)
        {
            this.store = store;
            this.memstore = memstore;
            this.webapi = webApiClient;
            this.query = query;
            this.logger = logger;
            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
            // Construction moves straight from NotInitialized to ReadyToSync without raising a
            // status event.
            syncroStatus = SyncerStatus.ReadyToSync;
            this.Title = title;
        }
        #endregion CONSTRUCTOR

        #region PROPERTIES
        public bool RequiresPermanentConnection
        {
            // A zero offline allowance means the collection must stay connected; for example 30
            // seconds is 0.5 minutes and still counts as allowed offline time.
            get { return this.maxTimeOffline.TotalMinutes == 0; }
        }

        /// <summary>Aggressiveness of sync</summary>
        public TimeSpan RefreshPeriod
        {
            get { return refreshPeriod; }
            set { refreshPeriod = value; }
            
        }

        /// <summary>Max time offline</summary>
        public TimeSpan MaxTimeOffline
        {
            get { return maxTimeOffline; }
            private set { maxTimeOffline = value; }
        }

        /// <summary>used to raise event when the agent status changes</summary>
        public IObservable<SyncerStatus> SyncStatusChanged { get { return statusChangedSubject.AsObservable(); } }
        public IObservable<(ISyncSlave, SyncerStatus, string)> SyncStatusChangedDetailed { get { return syncStatusChangedDetailedSubject.AsObservable(); } }

        /// <summary>used to raise event when the collection data changes</summary>
        public IObservable<Type> DataChanged { get { return dataChangedSubject.AsObservable(); } }

        /// <summary>get the current synchronizer status</summary>
        public SyncerStatus SyncroStatus
        {
            get { return syncroStatus; }
            protected set
            {
                syncroStatus = value;
                // Every assignment is pushed to subscribers, even a repeat of the current value.
                statusChangedSubject.OnNext(value);
            }
        }
        #endregion PROPERTIES

        #region SYNC utility methods
        /// <summary>Returns the last recorded sync time</summary>
        public async Task<DateTimeOffset?> GetLastSyncTime() => lastSyncTime ?? await store.GetSyncTimeAsync();
        #endregion SYNC utility methods

        /// <summary>resets all to the defaults</summary>
        public virtual async Task<ResultMessage> HardReset()
        {
            // Clearing the cache first makes the next GetLastSyncTime fall back to the store,
            // which ClearSyncInfo then empties.
            lastSyncTime = null;
            await store.ClearSyncInfo();
            memstore.Clear();
            return ResultMessage.EmptySuccess;
        }
        public virtual async Task<ResultMessage> PullAll()
        {
            UpdateSyncStatus(SyncerStatus.Syncing,SyncerStatus.Syncing.ToString());
            IEnumerable<T> things = null;
            // Server time is taken before the pull, so records changing during the download fall
            // after the stored sync time rather than being skipped.
            DateTimeOffset serverTime;
            try
            {
                serverTime = await SyncUtil.GetCurrentServerTime(webapi);
                var t = query.PullAllAsync();
                // Awaiting the same task twice just yields the finished result; the second await
                // returns it.
                await Task.WhenAll(t);
                var result = await t;
                if (result.Success)
                {
                    // Materialized once so the same snapshot goes to both the database and the
                    // memory store.
                    things = result.Result.ToList();
                }
                else
                {
                    // The failure status is worked out from the server state rather than fixed, so
                    // offline and server errors can be told apart.
                    var status = await SyncUtil.WotsMyStatus(this, webapi, null);
                    UpdateSyncStatus(status, result.Message);
                    return ResultMessage.Fail(result.Message);
                }
            }
            catch (Exception e)
            {
                var status = await SyncUtil.WotsMyStatus(this, webapi, e);
                UpdateSyncStatus(status, e.Message);
                logger.Error(e);
                return ResultMessage.Fail(e.Message);
            }
            #region COMMIT
            try
            {
                // Full replace: the store is emptied before inserting, so a failed insert leaves
                // it empty until the next successful pull.
                await store.ClearAsync();
                if(!await store.InsertManyAsync(things)) { throw new Exception("Datastore update failed"); }
                // Sync time is recorded only after the insert succeeds, and memory is loaded only
                // after that, keeping the memory copy from running ahead of the store.
                await store.SetSyncTimeAsync(serverTime);
                lastSyncTime = serverTime;
                memstore.LoadAll(things);
                
                UpdateSyncStatus(SyncerStatus.Idle, "");
                // DataChanged is raised only after the status is back to Idle.
                dataChangedSubject.OnNext(typeof(T));
                return ResultMessage.EmptySuccess;
            }
            catch (Exception e)
            {
                var status = await SyncUtil.WotsMyStatus(this, webapi, e);
                UpdateSyncStatus(status, e.Message);
                logger.Error(e);
                return ResultMessage.Fail($"Failed to sync {this.Title}:{typeof(T).ToString()} info: {e.Message}");
            }
            #endregion
        }

        /// <summary>Will attempt to "sync" uploading any pending updates</summary>
        public virtual Task<ResultMessage> PullChanges()
        {
            // No incremental path at this level, so a change pull is a full pull.
            return PullAll();
        }

        private void UpdateSyncStatus(SyncerStatus newStatus, string message = "")
        {
            SyncroStatus = newStatus;
            syncStatusChangedDetailedSubject.OnNext((this, newStatus, message));
        }

        public async Task RefreshStatus()
        {
            // Skipped while a pull is running so a status probe cannot overwrite Syncing mid-sync.
            if(syncroStatus == SyncerStatus.Syncing) return;
            var status = await SyncUtil.WotsMyStatus(this, webapi);
            if(this.syncroStatus == status) return;
            UpdateSyncStatus(status);
        }
    }
}
