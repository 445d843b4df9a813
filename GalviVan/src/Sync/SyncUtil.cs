/*
 * Turns a syncer's last sync time into a SyncerStatus by measuring its age against a
 * server-corrected clock. WotsMyStatus first maps an HTTP 401 protocol error to NotConnected. It
 * then reads the last sync time and compares its age with the syncer's MaxTimeOffline and
 * RefreshPeriod. GetCurrentServerTime supplies that clock: it refreshes ClockAdjustment from the
 * server at most once per ServerTimeRefreshMinutes, serialized by ClockMutex, and otherwise
 * returns device time plus the stored adjustment. The clock state is static, so every syncer
 * shares one adjustment.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Yummy.Sync;

namespace GalviVan.Sync
{
    public static class SyncUtil
    {
        const int ServerTimeRefreshMinutes = 60;

        /// <summary>
        /// Server time minus device time at the last successful fetch. It stays null until a fetch
        /// succeeds, and a failed fetch keeps the previous value.
        /// </summary>
        public static TimeSpan? ClockAdjustment
        {
            get;
            set;
        }

        public static DateTimeOffset? LastClockCheck
        {
            get;
            set;
        }

        public static Task<SyncerStatus> WotsMyStatus(this ISyncSlave syncer, Exception exception = null)
        {
            return WotsMyStatus(syncer, null, exception);
        }

        public static async Task<SyncerStatus> WotsMyStatus(this ISyncSlave syncer, YummyWebApiClient webapi, Exception exception = null)
        {
            // check if exception is unauthorized - if so return not connected
            if (exception != null)
            {
                try
                {
                    if (exception is WebException webex)
                    {
                        if (webex.Status == WebExceptionStatus.ProtocolError)
                        {
                            if (webex.Response is HttpWebResponse response)
                            {
                                if (response.StatusCode == HttpStatusCode.Unauthorized)
                                {
                                    return SyncerStatus.NotConnected;
                                }
                            }
                        }
                    }
                }
                catch { }
            }
            // if authorized, go onto time diff calcs
            DateTimeOffset? lastsync = await syncer.GetLastSyncTime();
            // A syncer with no recorded sync is Crisis, and the clock is not consulted.
            if (lastsync == null)
                return SyncerStatus.Crisis;
            DateTimeOffset currentTime = await GetCurrentServerTime(webapi);
            TimeSpan diff = currentTime - lastsync.Value;
            // This check runs after the clock lookup, so it can still trigger a server time
            // refresh even though the age is ignored.
            if (syncer.RequiresPermanentConnection)
                return SyncerStatus.Crisis;
            // Example: age 3h, MaxTimeOffline 24h, RefreshPeriod 1h gives OutOfDate. Crisis is
            // tested first, so it wins when both limits are passed.
            bool requiresServerOnline = diff >= syncer.MaxTimeOffline;
            bool requiresServerUpdate = diff >= syncer.RefreshPeriod;
            if (requiresServerOnline)
                return SyncerStatus.Crisis;
            if (requiresServerUpdate)
                return SyncerStatus.OutOfDate;
            return SyncerStatus.UpToDate;
        }

        public static AsyncLock ClockMutex { get; } = new AsyncLock();

        public static async Task<DateTimeOffset> GetCurrentServerTime(YummyWebApiClient webapi)
        {

            bool shouldCheck = !LastClockCheck.HasValue || LastClockCheck.Value.AddMinutes(ServerTimeRefreshMinutes) < DateTimeOffset.Now;
            if (shouldCheck)
            {
                using (await ClockMutex.LockAsync())
                {
                    // The check is repeated under the lock so callers that queued on ClockMutex
                    // skip the fetch once the first caller has updated LastClockCheck.
                    if (!LastClockCheck.HasValue || LastClockCheck.Value.AddMinutes(ServerTimeRefreshMinutes) < DateTimeOffset.Now)
                    {
                        await TryGetServerTime(webapi);
                    }
                }
            }
            if (ClockAdjustment.HasValue)
                return DateTimeOffset.Now.Add(ClockAdjustment.Value);
            else
                return DateTimeOffset.Now;
        }

        static async Task TryGetServerTime(YummyWebApiClient webapi)
        {
            // Attempt to fetch server time - fall back to local device time
            // This keeps this syncer being in sync 
            DateTimeOffset deviceTime = DateTimeOffset.Now;
            try
            {
                DateTimeOffset serverTime = await webapi.GetAsync<DateTimeOffset>("app/serverTime", 30);
                // Example: server 12:00:05 against device 12:00:00 stores +5s, which
                // GetCurrentServerTime then adds to every later device reading.
                ClockAdjustment = serverTime - deviceTime;
            }
            catch { } // use device time without any drift correction
            // This is set even when the fetch failed, so an unreachable server is retried only
            // after the 60-minute window.
            LastClockCheck = deviceTime;
        }
    }
}
