/*
 * Pulls application settings for the given domains from the server and stores them through
 * delegates supplied by the caller. PullAll marks itself Processing and takes the server's clock
 * as the sync time. It fetches settings for today's local date, records the sync time, writes each
 * key through SetKeyValue and finally calls SaveConfig once. Status changes go out on both
 * SyncStatusChanged and SyncStatusChangedDetailed through UpdateSyncStatus. PullChanges simply
 * calls PullAll, and RefreshStatus asks SyncUtil for a fresh status unless a pull is running.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Yummy.App;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Sync;
using Yummy.Types;


namespace GalviVan.App
{
    public class SettingsSyncSlave : ISyncSlave
    {
        /// <summary>
        /// Settings storage is reached only through these delegates: one writes a key, two read and
        /// write a stored sync time, and one persists everything.
        /// </summary>
        private readonly Func<string, string, bool> SetKeyValue;
        private readonly Func<string, DateTimeOffset, bool> SetSyncTime;
        private readonly Func<string, DateTimeOffset?> GetSyncTime;
        private readonly Func<Task<bool>> SaveConfig;
        private readonly YummyWebApiClient webapi;
        private readonly ILoggerFacade logger;
        private readonly IAppSettingsQuery query;
        private readonly ApplicationDomain[] domains;
        /// <summary>
        /// Key under which the sync time is stored and read through the delegates; the default is
        /// "AppSettingsLastSyncedAt".
        /// </summary>
        private readonly string SettingsLastSyncedAtKey;
        private readonly System.Reactive.Subjects.Subject<SyncerStatus> statusChangedSubject = new();
        private readonly System.Reactive.Subjects.Subject<(ISyncSlave, SyncerStatus, string)> syncStatusChangedDetailedSubject = new();
        private readonly System.Reactive.Subjects.Subject<Type> dataChangedSubject = new();
        private SyncerStatus syncroStatus = SyncerStatus.Unknown;

        /// <summary>
        /// Null until a successful fetch or after HardReset; while it is null, GetLastSyncTime
        /// falls back to the stored value.
        /// </summary>
        private DateTimeOffset? lastSyncTime = null;


        public SettingsSyncSlave(Func<string, string, bool> setSettingHandle, Func<string, DateTimeOffset, bool> setSyncTimeHandle, Func<string, DateTimeOffset?> getSyncTimeHandle, Func<Task<bool>> saveConfigHandle, YummyWebApiClient webapi, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, ILoggerFacade logger, IAppSettingsQuery settingsWebQuery, string title, ApplicationDomain[] domains, string lastSyncedAtKey = "AppSettingsLastSyncedAt")
        {
            this.SetKeyValue = setSettingHandle;
            this.SetSyncTime = setSyncTimeHandle;
            this.GetSyncTime = getSyncTimeHandle;
            this.SaveConfig = saveConfigHandle;
            this.webapi = webapi;
            MaxTimeOffline = maxTimeOffline;
            RefreshPeriod = refreshPeriod;
            this.logger = logger;
            query = settingsWebQuery;
            Title = title;
            this.domains = domains;
            SettingsLastSyncedAtKey = lastSyncedAtKey;
        }
        public bool RequiresPermanentConnection => false;
        public TimeSpan RefreshPeriod { get; private set; }
        public TimeSpan MaxTimeOffline { get; private set; }
        public string Title { get; private set; }

        public IObservable<SyncerStatus> SyncStatusChanged => statusChangedSubject.AsObservable();

        public IObservable<(ISyncSlave, SyncerStatus, string)> SyncStatusChangedDetailed => syncStatusChangedDetailedSubject.AsObservable();
        public IObservable<Type> DataChanged => dataChangedSubject.AsObservable();

        public SyncerStatus SyncroStatus
        {
            get { return syncroStatus; }
            // Emits on every assignment, even when the value does not change.
            private set
            {
                syncroStatus = value;
                statusChangedSubject.OnNext(value);
            }
        }

        public async Task<DateTimeOffset?> GetLastSyncTime()
        {
            return lastSyncTime ?? GetSyncTime(SettingsLastSyncedAtKey);
        }

        /// <summary>
        /// Clears only the in-memory time; the stored time remains, so GetLastSyncTime then returns
        /// that stored value.
        /// </summary>
        public virtual async Task<ResultMessage> HardReset()
        {
            lastSyncTime = null;
            return ResultMessage.EmptySuccess;
        }

        public virtual async Task<ResultMessage> PullAll()
        {
            // Setting Processing first makes RefreshStatus skip its check while this pull runs.
            UpdateSyncStatus(SyncerStatus.Processing, SyncerStatus.Processing.ToString());
            // The server's clock, not the local one, becomes the recorded sync time.
            var serverTime = await SyncUtil.GetCurrentServerTime(webapi);
            try
            {
                // DateTime.Now.Date is today's local date at midnight.
                var result = await query.GetSettings(DateTime.Now.Date, domains);
                if (result.Success)
                {
                    var settings = result.Result; ;
                    try
                    {
                        // The sync time is stored and UpToDate is reported before any setting is
                        // written. A later write or save failure replaces the status, but the
                        // stored time stays.
                        lastSyncTime = serverTime;
                        SetSyncTime(SettingsLastSyncedAtKey, serverTime);
                        UpdateSyncStatus(SyncerStatus.UpToDate);
                        foreach (var key in settings.Keys)
                        {
                            // Stops at the first key that fails. Keys already written stay in the
                            // config, and this method does not save them.
                            var success = SetKeyValue(key, settings[key]);
                            if (!success)
                            {
                                UpdateSyncStatus(await SyncUtil.WotsMyStatus(this, webapi), "Failed to save a setting");
                                return ResultMessage.Fail("Failed to save a setting");
                            }
                        }

                        // Runs once after all keys are written, so every pulled value is persisted
                        // in a single save.
                        var saveSuccess = await SaveConfig();
                        if (!saveSuccess)
                        {
                            UpdateSyncStatus(await SyncUtil.WotsMyStatus(this, webapi), "Failed to save config");
                            return ResultMessage.Fail("Failed to save config");
                        }
                        return ResultMessage.EmptySuccess;
                    }catch(Exception ex)
                    {
                        UpdateSyncStatus(await SyncUtil.WotsMyStatus(this, webapi, ex), ex.Message);
                        logger.Error(ex);
                        return ResultMessage.Fail("Failed to sync "+Title+". info: " + ex.Message);
                    }
                }
                else
                {
                    // The server call succeeded but reported failure; the status is recomputed by
                    // SyncUtil, and the server's message is passed on.
                    UpdateSyncStatus(await SyncUtil.WotsMyStatus(this, webapi), result.Message);
                    return ResultMessage.Fail(result.Message);
                }

                
            }
            catch (Exception ex)
            {
                UpdateSyncStatus( await SyncUtil.WotsMyStatus(this, webapi, ex), ex.Message);
                logger.Error(ex);
                return ResultMessage.Fail(ex.Message);
            }
        }

        public virtual Task<ResultMessage> PullChanges()
        {
            return PullAll(); //due to no pagination, just do "pull all"
        }

        /// <summary>
        /// The plain status observable fires first, through the SyncroStatus setter, and the
        /// detailed one follows with the message, which defaults to empty.
        /// </summary>
        private void UpdateSyncStatus(SyncerStatus newStatus, string message = "")
        {
            SyncroStatus = newStatus;
            syncStatusChangedDetailedSubject.OnNext((this, newStatus, message));
        }

        /// <summary>
        /// Does nothing during a pull, and emits only when the newly computed status differs from
        /// the current one.
        /// </summary>
        public async Task RefreshStatus()
        {
            if (syncroStatus == SyncerStatus.Processing) return;
            var serverStatus = await SyncUtil.WotsMyStatus(this, webapi);
            if (syncroStatus == serverStatus) return;

            UpdateSyncStatus(serverStatus);
        }
    }
}
