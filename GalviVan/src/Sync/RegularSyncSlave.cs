/*
 * Keeps a local datastore and an in-memory cache of entities of type T in step with a server,
 * either by a full reload (PullAll) or by pulling only the changes and deletions since the last
 * recorded sync time (PullChanges). PullChanges reads the stored sync time and hands over to
 * PullAll when none is stored or it is older than the keep window. Both pulls record the new sync
 * time as the server clock, read before the download, minus five seconds. Every status change goes
 * through UpdateSyncStatus to two Rx subjects, and DataChanged fires with typeof(T) when new data
 * has been stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Newtonsoft.Json;
using GalviVan.DataStore;
using Yummy.Logging;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Sync
{
    /// <summary>
    /// PK must implement IEquatable so keys can be compared by value; T is a reference type.
    /// </summary>
    public class RegularSyncSlave<T, PK> : ISyncSlave where T : class where PK : IEquatable<PK>
    {
        private readonly IRegularDatastore<T, PK> store;
        private readonly IRegularMemoryStore<T, PK> memstore;
        private readonly YummyWebApiClient webapi;
        private readonly IRegularQuery<T, PK> query;
        private readonly ILoggerFacade logger;

        private readonly Subject<SyncerStatus> statusChangedSubject = new Subject<SyncerStatus>();
        private readonly Subject<(ISyncSlave, SyncerStatus, string)> syncStatusChangedDetailedSubject = new Subject<(ISyncSlave, SyncerStatus, string)>();
        private readonly Subject<Type> dataChangedSubject = new Subject<Type>();

        private TimeSpan refreshPeriod;
        private TimeSpan maxTimeOffline;
        private TimeSpan keepWindow;

        private DateTimeOffset? lastSyncTime;
        /// <summary>
        /// The Error initial value never shows, since the constructor sets Offline before any
        /// caller can read it.
        /// </summary>
        private SyncerStatus syncroStatus = SyncerStatus.Error;

        public RegularSyncSlave(IRegularDatastore<T, PK> store, IRegularMemoryStore<T, PK> memstore, YummyWebApiClient webApiClient,
            IRegularQuery<T, PK> query, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, TimeSpan keepWindow, string title)
        {
            this.store = store;
            this.memstore = memstore;
            this.webapi = webApiClient;
            this.query = query;
            this.logger = logger;

            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
            this.keepWindow = keepWindow;
            this.syncroStatus = SyncerStatus.Offline;
            this.Title = title;
        }

        /// <summary>
        /// Only an exact zero counts: a MaxTimeOffline of 30 seconds gives TotalMinutes 0.5, so it
        /// does not require a permanent connection.
        /// </summary>
        public bool RequiresPermanentConnection => this.maxTimeOffline.TotalMinutes == 0;

        public TimeSpan RefreshPeriod
        {
            get { return refreshPeriod; }
            set { refreshPeriod = value; }
        }

        public TimeSpan MaxTimeOffline
        {
            get { return maxTimeOffline; }
            private set { maxTimeOffline = value; }
        }

        public TimeSpan KeepWindow
        {
            get { return keepWindow; }
            private set { keepWindow = value; }
        }

        public string Title { get; }

        public IObservable<SyncerStatus> SyncStatusChanged => this.statusChangedSubject.AsObservable();

        public IObservable<(ISyncSlave, SyncerStatus, string)> SyncStatusChangedDetailed => this.syncStatusChangedDetailedSubject.AsObservable();

        public IObservable<Type> DataChanged => this.dataChangedSubject.AsObservable();

        public SyncerStatus SyncroStatus
        {
            get { return syncroStatus; }
            // Each assignment pushes to SyncStatusChanged, even when the value is unchanged;
            // RefreshStatus checks for a change itself before setting.
            private set
            {
                syncroStatus = value;
                this.statusChangedSubject.OnNext(value);
            }
        }

        public async Task<DateTimeOffset?> GetLastSyncTime()
        {
            // The in-memory value wins once a pull has set it; until then, or after HardReset
            // nulls it, the time persisted in the store is used.
            if (lastSyncTime.HasValue) return lastSyncTime;
            return await this.store.GetSyncTimeAsync();
        }

        /// <summary>
        /// With the sync info cleared, the next PullChanges finds no stored time and falls back to
        /// a full PullAll.
        /// </summary>
        public async Task<ResultMessage> HardReset()
        {
            this.lastSyncTime = null;
            await this.store.ClearSyncInfo();
            await this.store.ClearAsync();
            this.memstore.Clear();
            return ResultMessage.EmptySuccess;
        }

        public async Task<ResultMessage> PullAll()
        {
            this.UpdateSyncStatus(SyncerStatus.Syncing, SyncerStatus.Syncing.ToString());
            IEnumerable<T> entities = null;
            // Get the current server time
            DateTimeOffset now = await SyncUtil.GetCurrentServerTime(this.webapi);
            try
            {
                // Pull the entire collection. To get the most complete picture, 
                // we'll just ask for the complete timeframe we keep on storage.
                var pullTask = this.query.PullSinceAsync(DateTimeOffset.Now.Add(-this.keepWindow));
                await Task.WhenAll(pullTask);
                var pulled = await pullTask;

                // A failed query leaves the store and cache untouched; the status reported comes
                // from SyncUtil rather than being assumed Offline.
                if (!pulled.Success)
                {
                    var status = await SyncUtil.WotsMyStatus(this, this.webapi);
                    this.UpdateSyncStatus(status, pulled.Message);
                    return ResultMessage.Fail(pulled.Message);
                }
                // Materialised once so the same list feeds both the datastore insert and the
                // memory cache.
                entities = pulled.Result.ToList();
            }
            catch (Exception ex)
            {
                var status = await SyncUtil.WotsMyStatus(this, this.webapi, ex);
                this.UpdateSyncStatus(status, ex.Message);
                this.logger.Error(ex);
                return ResultMessage.Fail(ex.Message);
            }
            try
            {
                // The store is emptied only after the whole pull has succeeded, so a failed
                // download keeps the old local data. If the insert fails after the clear, the
                // store stays empty with its sync info cleared, so the next pull is a full one,
                // while the in-memory cache still holds its previous contents.
                this.lastSyncTime = null;
                await this.store.ClearSyncInfo();
                await this.store.ClearAsync(); // clear the collection in the datastore
                if (!await this.store.InsertManyAsync(entities)) throw new Exception("Datastore insert failed");

                // The server time was read before the download, so with a server time of 12:00:00
                // the stored time is 11:59:55, and anything changed on the server while the pull
                // ran falls after it and is fetched again next time.
                this.lastSyncTime = now.AddSeconds(-5);
                await this.store.SetSyncTimeAsync(this.lastSyncTime.Value);
                // The cache is loaded whether or not it was initialised, unlike PullChanges, which
                // only touches an initialised cache.
                this.memstore.LoadAll(entities);

                this.UpdateSyncStatus(SyncerStatus.OK, "");
                this.dataChangedSubject.OnNext(typeof(T));
                return ResultMessage.EmptySuccess;
            }
            catch (Exception ex)
            {
                var status = await SyncUtil.WotsMyStatus(this, this.webapi, ex);
                this.UpdateSyncStatus(status, ex.Message);
                this.logger.Error(ex);
                return ResultMessage.Fail($"Failed to sync {typeof(T).FullName}: {ex.Message}");
            }
        }

        public async Task<ResultMessage> PullChanges()
        {
            this.UpdateSyncStatus(SyncerStatus.Syncing, SyncerStatus.Syncing.ToString());
            IEnumerable<T> entities = null;
            // Get the current server time
            DateTimeOffset now = await SyncUtil.GetCurrentServerTime(this.webapi);
            try
            {
                try
                {
                    // Get the last sync time 
                    var lastSyncOnDevice = await this.store.GetSyncTimeAsync();

                    // This is the oldest time kept locally, not a padded sync time: with a 30-day
                    // keep window, a device last synced 40 days ago falls before it and gets a
                    // full PullAll.
                    var lastSyncWithPadding = DateTimeOffset.Now.Add(-this.keepWindow);

                    // If current device last sync tie is null, or less than the time we keep, do a full sync
                    if (lastSyncOnDevice == null || lastSyncOnDevice < lastSyncWithPadding)
                    {
                        return await this.PullAll();
                    }
                    var lastSync = lastSyncOnDevice.Value;

                    // Get changed and deleted items since last synctime
                    var pullChangesTask = this.query.PullChangesAsync(lastSync, lastSyncWithPadding);
                    // The changes request and the deletions request run concurrently and are
                    // awaited together on the next line, so both have finished before either
                    // result is inspected.
                    var pullDeletedTask = this.query.GetDeletedAsync(lastSync);
                    await Task.WhenAll(pullChangesTask, pullDeletedTask);

                    // restrieve the changed entities
                    var pullChangesResult = await pullChangesTask;
                    // Changes are checked first; if they failed, the deletions result is discarded
                    // even if it succeeded, and no sync time is written.
                    if (!pullChangesResult.Success)
                    {
                        var status = await SyncUtil.WotsMyStatus(this, this.webapi);
                        this.UpdateSyncStatus(status, pullChangesResult.Message);
                        return ResultMessage.Fail(pullChangesResult.Message);
                    }
                    entities = pullChangesResult.Result.ToList();

                    // retrieve the deleted items
                    var pullDeletedResult = await pullDeletedTask;
                    if(!pullDeletedResult.Success)
                    {
                        var status = await SyncUtil.WotsMyStatus(this, this.webapi);
                        this.UpdateSyncStatus(status, pullDeletedResult.Message);
                        return ResultMessage.Fail(pullDeletedResult.Message);
                    }

                    // Merge the entities into the datastore (insert or update)
                    if (entities.Any())
                    {
                        // Merging inserts new items and updates existing ones; a false return is
                        // turned into an exception so the catch below reports it and the sync time
                        // is not advanced.
                        bool mergeResult = await this.store.MergeAsync(entities);
                        if (!mergeResult) throw new Exception("Merging to datastore failed");

                        // If the memory cache is initialized, merge the data there as well
                        if (this.memstore.Initialized) this.memstore.Merge(entities);
                    }

                    // Delete the removed entities
                    var deleted = pullDeletedResult.Result.ToList();
                    if (deleted.Any())
                    {
                        // Deletion runs after the merge, so an item both changed and deleted since
                        // the last sync ends up removed.
                        bool deleteResult = await this.store.DeleteAsync(deleted);
                        if (!deleteResult) throw new Exception("Deleting from datastore failed");

                        // If the memory cache is initialized, delete the data from there as well
                        if (this.memstore.Initialized) this.memstore.Delete(deleted);
                    }

                    // Reached only when the merge and the delete both succeeded; any earlier
                    // failure keeps the old sync time, so the next run asks for the same window
                    // again.
                    this.lastSyncTime = now.AddSeconds(-5);
                    await this.store.SetSyncTimeAsync(this.lastSyncTime.Value);

                }
                catch (Exception ex)
                {
                    var status = await SyncUtil.WotsMyStatus(this, this.webapi, ex);
                    this.UpdateSyncStatus(status, ex.Message);
                    this.logger.LogError(ex);
                    return ResultMessage.Fail($"Failed to sync {typeof(T).FullName}: {ex.Message}");
                }
            }
            finally
            {
                // Runs on every exit from the block, including the early return through PullAll
                // and the failure returns, so expired items are always pruned.
                await this.store.ClearOldAsync(); // make sure items are removed in the datastore if expired
            }

            //update sync status
            if (entities.Count() > 0) this.dataChangedSubject.OnNext(typeof(T));
            // DataChanged fires only when changed items arrived, not for deletions alone. The OK
            // status is set only on the incremental path, because the PullAll and failure paths
            // have already returned.
            this.UpdateSyncStatus(SyncerStatus.OK, "");
            return ResultMessage.EmptySuccess;
        }

        /// <summary>
        /// The plain status event fires first, through the property setter, then the detailed event
        /// carrying this instance and the message.
        /// </summary>
        private void UpdateSyncStatus(SyncerStatus newStatus, string message = "")
        {
            this.SyncroStatus = newStatus;
            this.syncStatusChangedDetailedSubject.OnNext((this, newStatus, message));
        }

        public async Task RefreshStatus()
        {
            // A status check never overwrites Syncing while a pull is running, and an unchanged
            // status raises no events.
            if (this.syncroStatus == SyncerStatus.Syncing) return;
            var newSyncStatus = await SyncUtil.WotsMyStatus(this, this.webapi);
            if (this.syncroStatus == newSyncStatus) return;
            this.UpdateSyncStatus(newSyncStatus);
        }
    }
}
