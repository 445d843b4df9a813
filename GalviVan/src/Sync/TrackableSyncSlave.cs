/*
 * Keeps a local datastore and memory store for one entity type in step with a change-tracking
 * server query, using a stored sync time and version number. PullAll fetches every record,
 * replaces both stores and stores the highest version seen; PullChanges asks the server for its
 * tracking status and either does nothing, falls back to PullAll, or merges only the records newer
 * than the stored version. Every outcome is published through UpdateSyncStatus, and RefreshStatus
 * compares local and remote status between pulls.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GalviVan.DataStore;
using Yummy.Logging;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Sync
{
    public class TrackableSyncSlave<T, PK> : ISyncSlave
        where T : class
        where PK : IEquatable<PK>
    {
        private readonly IChangeTrackingMergeableDatastore<T> store;
        private readonly IChangeTrackingMergeableMemoryStore<T, PK> memstore;
        private readonly YummyWebApiClient webapi;
        private readonly IChangeTrackingQuery<T> query;
        private readonly ILoggerFacade logger;
        private readonly Subject<SyncerStatus> statusChangedSubject = new();

        private readonly Subject<(ISyncSlave Sender, SyncerStatus Status, string Detail)> statusChangedDetailedSubject = new();

        private readonly Subject<Type> dataChangedSubject = new();
        private SyncerStatus syncroStatus = SyncerStatus.Offline;

        private TimeSpan refreshPeriod;

        private TimeSpan maxTimeOffline;

        /// <summary>
        /// In-memory copy of the last sync time; null sends GetLastSyncTime to the datastore, and
        /// both pulls set it only after the store is written.
        /// </summary>
        private DateTimeOffset? lastSyncTime;
        public TrackableSyncSlave(IChangeTrackingMergeableDatastore<T> store, IChangeTrackingMergeableMemoryStore<T, PK> memstore, YummyWebApiClient webApiClient, IChangeTrackingQuery<T> query, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string title)
        {
            this.store = store;
            this.memstore = memstore;
            this.webapi = webApiClient;
            this.query = query;
            this.logger = logger;
            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;

            // Set through the field, so subscribers do not receive the Initializing status.
            syncroStatus = SyncerStatus.Initializing;

            Title = title;
        }
        public bool RequiresPermanentConnection
        {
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
        public string Title { get; }

        public IObservable<SyncerStatus> SyncStatusChanged => statusChangedSubject.AsObservable();
        public IObservable<(ISyncSlave, SyncerStatus, string)> SyncStatusChangedDetailed => statusChangedDetailedSubject.AsObservable();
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

        /// <summary>
        /// Clears the cached time, then the stored sync info, the stored records and the memory
        /// store; it makes no server call and always reports success.
        /// </summary>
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
            UpdateSyncStatus(SyncerStatus.Downloading, SyncerStatus.Downloading.ToString());
            IEnumerable<ChangeTrackingRecord<T>> things = null;
            DateTimeOffset serverTime = await SyncUtil.GetCurrentServerTime(webapi);

            try
            {
                var result = await query.PullAllAsync();

                if (result.Success)
                {
                    things = result.Result.ToList();
                }
                else
                {
                    var status = await SyncUtil.WotsMyStatus(this, webapi);
                    UpdateSyncStatus(status, result.Message);
                    return ResultMessage.Fail(result.Message);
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
                // A non-empty pull replaces everything: sync info, cached time, datastore and
                // memory store are all cleared before the records are merged back in.
                if (things.Count() != 0)
                {
                    await store.ClearSyncInfo();
                    lastSyncTime = null;
                    await store.ClearAsync();
                    memstore.Clear();

                    // The highest CurrentVersion becomes the stored sync version; for records at
                    // versions 12, 40 and 17 it is 40, the value PullChanges later compares with
                    // the server and passes to PullChangesAsync.
                    long maxSeqId = things.Max(a => a.CurrentVersion);
                    if (!await store.MergeAsync(things))
                    {
                        throw new Exception($"Merging records to datastore failed");
                    }
                    await store.SetSyncVersionAsync(serverTime, maxSeqId);
                    lastSyncTime = serverTime;

                    // Only records whose Operation appears in "IU" are loaded into memory, so
                    // records with any other operation are kept out of the memory store.
                    memstore.LoadAll(things.Where(a => "IU".Contains(a.Operation)).Select(b => b.Value));
                }
                else
                {
                    // An empty pull leaves the existing data in place and moves only the sync
                    // time; the stored version is not changed.
                    await store.SetSyncTimeAsync(serverTime);
                    lastSyncTime = serverTime;
                }

                UpdateSyncStatus(SyncerStatus.Connected, string.Empty);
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

            UpdateSyncStatus(SyncerStatus.Downloading, SyncerStatus.Downloading.ToString());
            IEnumerable<ChangeTrackingRecord<T>> things = null;
            DateTimeOffset serverTime = await SyncUtil.GetCurrentServerTime(webapi);
            try
            {
                //If sync info has not yet been set we don't know what needs to be synchronized
                var syncTime = await store.GetSyncTimeAsync();
                var syncVer = await store.GetSyncVersionAsync();

                // Both the time and the version must be stored; either one missing sends the call
                // through PullAll, which publishes its own status.
                if (syncTime is null || syncVer is null)
                {
                    return await PullAll();
                }

                var result = await query.GetChangeTrackingStatus();
                // A failed or empty status reply publishes the remote status and fails without
                // touching the stores.
                if (!result.Success || result.Result == null)
                {
                    var status = await SyncUtil.WotsMyStatus(this, webapi);
                    UpdateSyncStatus(status, result.Message);
                    return ResultMessage.Fail(result.Message);
                }
                var trackingStatus = result.Result;

                // If the last sync is older than the server's retention time, a full pull replaces
                // incremental merging: with a retention of 2 days and a sync time 3 days before
                // serverTime, the difference exceeds it and PullAll runs.
                if (syncTime != null && (serverTime - syncTime.Value) > trackingStatus.RetentionTime)
                {
                    return await PullAll();
                }

                // Matching versions mean nothing has changed: the status goes to Connected, but
                // the sync time is not moved and DataChanged is not raised.
                if (syncVer.Value == trackingStatus.SyncVersion)
                {
                    UpdateSyncStatus(SyncerStatus.Connected, string.Empty);
                    return ResultMessage.EmptySuccess;
                }

                // Changes are requested with the stored version; their highest CurrentVersion
                // becomes the new stored version, as in PullAll.
                var findChanges = await query.PullChangesAsync(syncVer.Value);


                things = findChanges.Result.ToList();

                if (things.Count() != 0)
                {
                    long maxSeqId = things.Max(a => a.CurrentVersion);
                    // Here the datastore is merged into rather than cleared, so records outside
                    // the change set stay as they were.
                    if (!await store.MergeAsync(things))
                    {
                        throw new Exception($"Merging records to datastore failed");
                    }
                    await store.SetSyncVersionAsync(serverTime, maxSeqId);
                    lastSyncTime = serverTime;

                    // The memory store is merged only if it is already initialized; an unloaded
                    // memory store is not touched here.
                    if (memstore.Initialized)
                    {
                        memstore.Merge(things);
                    }
                }
                else
                {
                    await store.SetSyncTimeAsync(serverTime);
                    lastSyncTime = serverTime;
                }
            }
            catch (Exception e)
            {
                // Any exception, including a failed merge, publishes the remote status worked out
                // with that exception and returns a failure naming the entity type.
                var status = await SyncUtil.WotsMyStatus(this, webapi, e);
                UpdateSyncStatus(status, e.Message);
                logger.LogError(e);
                return ResultMessage.Fail($"Failed to sync {typeof(T).FullName}: " + e.Message);
            }

            // DataChanged is raised only when at least one change record arrived; an empty change
            // pull stays silent to data subscribers.
            if (things.Count() > 0)
            {
                dataChangedSubject.OnNext(typeof(T));
            }

            UpdateSyncStatus(SyncerStatus.Connected, string.Empty);
            return ResultMessage.EmptySuccess;
        }

        private void UpdateSyncStatus(SyncerStatus newStatus, string message = "")
        {

            SyncroStatus = newStatus;
            statusChangedDetailedSubject.OnNext((this, newStatus, message));
        }

        /// <summary>
        /// Compares the current status of the syncer with that of the remote host.
        /// Pushes the result as a status update to subscribers
        /// Call this to detect if a connection has been restored or lost.
        /// </summary>
        public async Task RefreshStatus()
        {
            // Skipped while a pull is running so the Downloading status is not overwritten.
            if (syncroStatus == SyncerStatus.Downloading) return;

            var remoteStatus = await SyncUtil.WotsMyStatus(this, webapi);

            if (syncroStatus == remoteStatus) return;

            UpdateSyncStatus(remoteStatus, "");
        }
    }
}
