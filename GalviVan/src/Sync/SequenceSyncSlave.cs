/*
 * Keeps a local datastore and an in-memory store of T in step with a web query, tracking the
 * highest sequence number seen so later pulls fetch only newer rows. PullAll replaces the whole
 * local copy, optionally limited by a keep window, and records the server time and maximum
 * sequence as the sync point. PullChanges reads that point, falls back to PullAll when any part is
 * missing, and merges the returned rows. Progress goes out through a status property whose setter
 * publishes, a detailed observable carrying a message, and DataChanged carrying typeof(T) when
 * rows are written.
 */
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
    public class SequenceSyncSlave<T, PK> : ISyncSlave where T : class
            where PK : IEquatable<PK>
    {
        private readonly ISeriousDatastore<T> store;
        private readonly ISeriousMemoryStore<T, PK> memstore;
        private readonly YummyWebApiClient webapi;
        private readonly ISequenceQuery<T> query;

        private readonly ILoggerFacade logger;
        /// <summary>
        /// Extracts each row's sequence number; the maximum over a batch becomes the stored sync
        /// version that PullChanges passes to PullAfterAsync.
        /// </summary>
        private readonly Func<T, long> seqSelector;
        /// <summary>
        /// Gives each row's time; only rows at or after memstore.WindowStart go into memory, while
        /// the datastore receives the whole batch.
        /// </summary>
        private readonly Func<T, DateTimeOffset> timeSelector;
        private TimeSpan refreshPeriod;
        private TimeSpan maxTimeOffline;
        /// <summary>
        /// Null means no age limit: PullAll starts from DateTimeOffset.MinValue and PullChanges
        /// passes a null cut-off point.
        /// </summary>
        private TimeSpan? keepWindow;

        /// <summary>
        /// Set only after a PullChanges that found no rows; reset to null whenever rows are written
        /// or stores are cleared, so GetLastSyncTime then reads the datastore instead.
        /// </summary>
        private DateTimeOffset? lastSyncTime;

        private readonly Subject<SyncerStatus> statusChangedSubject = new();
        private readonly Subject<(ISyncSlave slave, SyncerStatus status, string message)> syncStatusChangedDetailedSubject = new();
        private readonly Subject<Type> dataChangedSubject = new();

        private SyncerStatus syncroStatus = SyncerStatus.Unknown;

        public SequenceSyncSlave(ISeriousDatastore<T> store,
            ISeriousMemoryStore<T, PK> memstore,
            YummyWebApiClient webApiClient,
            ISequenceQuery<T> query,
            ILoggerFacade logger,
            TimeSpan maxTimeOffline,
            TimeSpan refreshPeriod,
            TimeSpan? keepWindow, 
            Func<T, long> seqSelector,
            Func<T, DateTimeOffset> timeSelector,
            string title)
        {
            this.store = store;
            this.memstore = memstore;
            this.webapi = webApiClient;
            this.query = query;

            this.logger = logger;

            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
            this.keepWindow = keepWindow;

            this.seqSelector = seqSelector;
            this.timeSelector = timeSelector;

            // Overrides the Unknown initialiser; assigned to the field directly, so nothing is
            // published on the status observables.
            this.syncroStatus = SyncerStatus.Offline;

            this.Title = title;
        }

        /// <summary>
        /// TotalMinutes is fractional, so only an exactly zero span counts: 30 seconds gives 0.5
        /// and does not require a permanent connection.
        /// </summary>
        public bool RequiresPermanentConnection => this.maxTimeOffline.TotalMinutes == 0;
        public TimeSpan RefreshPeriod { get => this.refreshPeriod; set => this.refreshPeriod = value; }
        public TimeSpan MaxTimeOffline { get => this.maxTimeOffline; private set => this.maxTimeOffline = value; }
        public TimeSpan? KeepWindow { get => this.keepWindow; private set => this.keepWindow = value; }
        public string Title { get; }
        public IObservable<SyncerStatus> SyncStatusChanged => statusChangedSubject.AsObservable();
        public IObservable<ValueTuple<ISyncSlave, SyncerStatus, string>> SyncStatusChangedDetailed => syncStatusChangedDetailedSubject.AsObservable();
        public IObservable<Type> DataChanged => dataChangedSubject.AsObservable();
        public SyncerStatus SyncroStatus
        {
            get { return this.syncroStatus; }
            // Every assignment publishes, even of an unchanged value; RefreshStatus compares first
            // to avoid that.
            private set { syncroStatus = value; this.statusChangedSubject.OnNext(value); }
        }
        public async Task<DateTimeOffset?> GetLastSyncTime()
        {
            if (lastSyncTime != null)
                return lastSyncTime;
            else
                return await store.GetSyncTimeAsync();
        }

        /// <summary>
        /// Clears in the same order as PullAll's preparation: cached time, stored sync info,
        /// datastore rows, then memory; no status or DataChanged event is raised.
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
            UpdateSyncStatus(SyncerStatus.Refreshing, SyncerStatus.Refreshing.ToString());
            IEnumerable<T>? things = null;

            // Fetched outside the try blocks, so an exception here is not caught or reported by
            // this method.
            DateTimeOffset serverTime = await SyncUtil.GetCurrentServerTime(this.webapi);

            try
            {
                Task<ResultMessage<IEnumerable<T>>> pullTask;

                // Both branches cast query to ITimeframeQuery<T>; an InvalidCastException lands in
                // the catch below and is reported as a failure. With a 7-day window the pull
                // starts at local now minus 7 days.
                if (keepWindow == null)
                    pullTask = ((ITimeframeQuery<T>)query).PullSinceAsync(DateTimeOffset.MinValue);
                else
                    pullTask = ((ITimeframeQuery<T>)query).PullSinceAsync(DateTimeOffset.Now.Add(-keepWindow.Value));

                await Task.WhenAll(pullTask);

                var r = await pullTask;

                // A failed result or a null Result leaves both stores untouched and sets the
                // status from SyncUtil.WotsMyStatus with the query message.
                if (r.Success && r.Result != null)
                    things = r.Result.ToList();
                else
                {
                    var state = await SyncUtil.WotsMyStatus(this, this.webapi);
                    UpdateSyncStatus(state, r.Message);
                    return ResultMessage.Fail(r.Message);
                }
            }
            catch (Exception ex)
            {
                var state = await SyncUtil.WotsMyStatus(this, webapi, ex);
                UpdateSyncStatus(state, ex.Message);
                
                logger.Error(ex);
                return ResultMessage.Fail(ex.Message);
            }

            try
            {
                // The store and its sync point are emptied before the insert, so a failed insert
                // leaves no sync point, and the next PullChanges falls back to PullAll.
                lastSyncTime = null;
                await store.ClearSyncInfo();
                await store.ClearAsync();

                // save to datastore
                // save to memstore
                long? maxSeqId = things.Count() == 0 ? null : things.Max(a => seqSelector(a));

                if (!await store.InsertManyAsync(things))
                {
                    throw new Exception("Datastore update failed");
                }

                if (maxSeqId != null)
                    await store.SetSyncVersionAsync(serverTime, maxSeqId.Value);
                else
                    await store.SetSyncTimeAsync(serverTime);

                // Unlike the merge in PullChanges, this load does not check memstore.Initialized
                // first.
                memstore.LoadAll(things.Where(a=> timeSelector(a) >= memstore.WindowStart));

                UpdateSyncStatus(SyncerStatus.Success);
                dataChangedSubject.OnNext(typeof(T));

                return ResultMessage.EmptySuccess;
            }
            catch (Exception ex)
            {
                var state = await SyncUtil.WotsMyStatus(this, webapi);
                UpdateSyncStatus(state, ex.Message);

                logger.Error(ex);
                return ResultMessage.Fail("Failed to sync " + typeof(T).FullName + ": " + ex.Message);
            }
        }


        public async Task<ResultMessage> PullChanges()
        {
            UpdateSyncStatus(SyncerStatus.Refreshing, SyncerStatus.Refreshing.ToString());

            IEnumerable<T>? things = null;
            DateTimeOffset serverTime = await SyncUtil.GetCurrentServerTime(this.webapi);

            try
            {
                var st = await store.GetSyncTimeAsync();
                var sv = await store.GetSyncVersionAsync();

                // Local DateTime.Now minus the window, passed to the query as a cut-off.
                DateTime? keepWinPoint = keepWindow == null ? null : DateTime.Now.Add(-keepWindow.Value);

                // Missing time or version, as after HardReset or an empty PullAll, switches to a
                // full pull that sets its own status; the finally block still runs ClearOldAsync
                // afterwards.
                if (st == null || sv == null)
                    return await PullAll();

                var result = await query.PullAfterAsync((int)sv.Value, keepWinPoint);

                if (!result.Success)
                {
                    var state = await SyncUtil.WotsMyStatus(this, webapi);
                    UpdateSyncStatus(state, result.Message);

                    return ResultMessage.Fail(result.Message);
                }

                things = result.Result.ToList();

                // Nothing new: only the sync time advances, the version stays, and the time is
                // cached so GetLastSyncTime skips the datastore.
                if (things.Count() == 0)
                {
                    await store.SetSyncTimeAsync(serverTime);
                    this.lastSyncTime = serverTime;
                }
                else
                {
                    long maxSeqId = things.Max(a => seqSelector(a));

                    if (!await store.MergeAsync(things))
                    {
                        throw new Exception("Merging to datastore failed");
                    }

                    await store.SetSyncVersionAsync(serverTime, maxSeqId);
                    // Cleared so GetLastSyncTime reads the time just stored with the version.
                    this.lastSyncTime = null;

                    // Memory is merged only once it has been loaded.
                    if (memstore.Initialized)
                        memstore.Merge(things.Where(a => timeSelector(a) >= memstore.WindowStart));
                }
            }
            catch (Exception ex)
            {
                var state = await SyncUtil.WotsMyStatus(this, webapi, ex);
                UpdateSyncStatus(state, ex.Message);

                logger.LogError(ex);

                return ResultMessage.Fail("Failed to sync " + typeof(T).FullName + ": " + ex.Message);
            }
            finally
            {
                // Runs after success, failure and the PullAll fallback alike; an exception thrown
                // here propagates to the caller.
                await this.store.ClearOldAsync();
            }


            // things is non-null here because every path that leaves it null has already returned.
            if (things.Count() > 0)
                dataChangedSubject.OnNext(typeof(T));

            UpdateSyncStatus(SyncerStatus.Success);

            return ResultMessage.EmptySuccess;
        }


        /// <summary>
        /// Sets the property, which publishes to SyncStatusChanged, then publishes the same status
        /// with the message, empty by default, to SyncStatusChangedDetailed.
        /// </summary>
        private void UpdateSyncStatus(SyncerStatus newStatus, string message = "")
        {
            SyncroStatus = newStatus;

            this.syncStatusChangedDetailedSubject.OnNext((this, newStatus, message));
        }


        public async Task RefreshStatus()
        {
            // Leaves the status alone while a pull is running so Refreshing is not replaced
            // mid-sync.
            if (syncroStatus == SyncerStatus.Refreshing)
                return;

            var s = await SyncUtil.WotsMyStatus(this, webapi);

            // Publishes only when the status actually changes.
            if (this.syncroStatus == s)
                return;

            UpdateSyncStatus(s);
        }
    }
}
