/*
 * Reads, writes and clears the Sync rows kept under a name, each holding a sync time and an
 * optional version. Both getters load every row for the name untracked, order them in memory by
 * time and take the newest, so if duplicates exist the newest row wins. Both setters go through
 * one path that keeps only the newest row, updates it and saves. The getters and clearing turn any
 * exception into a failed ResultMessage carrying its message, while the setters let exceptions
 * reach the caller.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Yummy.Types;

namespace GalviVan.DataStore
{
    /// <summary>
    /// Reads and writes a datastore's row in the Sync table (one per name: last sync time and
    /// version). The caller holds the context and its own lock.
    /// </summary>
    public static class DbSyncHelper
    {
        public static async Task<ResultMessage<DateTimeOffset?>> GetSyncTimeAsync(ClientDataStoreContext db, string name)
        {
            try
            {
                // The ordering runs in memory after ToArrayAsync has loaded the rows; a name with
                // no rows gives a successful result holding null.
                var sync = (await db.Syncs.AsNoTracking().Where(a => a.RecordType == name).ToArrayAsync()).OrderByDescending(a => a.SyncTime).FirstOrDefault();
                return ResultMessage<DateTimeOffset?>.Succeed(sync?.SyncTime);
            }
            catch (Exception ex)
            {
                return ResultMessage<DateTimeOffset?>.Fail(ex.Message);
            }
        }

        public static async Task<ResultMessage<long?>> GetSyncVersionAsync(ClientDataStoreContext db, string name)
        {
            try
            {
                // Gives the version of the newest row by time, which is null when that row was
                // only ever written by SetSyncTimeAsync.
                var sync = (await db.Syncs.AsNoTracking().Where(a => a.RecordType == name).ToArrayAsync()).OrderByDescending(a => a.SyncTime).FirstOrDefault();
                return ResultMessage<long?>.Succeed(sync?.Version);
            }
            catch (Exception ex)
            {
                return ResultMessage<long?>.Fail(ex.Message);
            }
        }

        public static Task SetSyncTimeAsync(ClientDataStoreContext db, DateTimeOffset time, string name)
            => setAsync(db, name, time, null);

        public static Task SetSyncVersionAsync(ClientDataStoreContext db, DateTimeOffset time, long version, string name)
            => setAsync(db, name, time, version);

        /// <summary>
        /// Keeps one row per name; a null version leaves the stored version as it is.
        /// </summary>
        private static async Task setAsync(ClientDataStoreContext db, string name, DateTimeOffset time, long? version)
        {
            // Loaded without AsNoTracking, so the changes to all[0] below are picked up by
            // SaveChangesAsync.
            var all = (await db.Syncs.Where(a => a.RecordType == name).ToArrayAsync()).OrderByDescending(a => a.SyncTime).ToArray();
            if (all.Length == 0)
            {
                // A first SetSyncTimeAsync stores a row whose version is null.
                db.Syncs.Add(new SqliteRecordSync(name, time, version));
            }
            else
            {
                all[0].SyncTime = time;
                if (version.HasValue)
                    all[0].Version = version;
                // Drops the older duplicates, so after any set the name has exactly one row.
                db.Syncs.RemoveRange(all.Skip(1));
            }
            // No try here, so a failed save throws to the caller instead of returning a result.
            await db.SaveChangesAsync();
        }

        public static async Task<ResultMessage> ClearSyncInfo(ClientDataStoreContext db, string name)
        {
            try
            {
                // A name with no rows removes nothing and still reports success.
                db.Syncs.RemoveRange(await db.Syncs.Where(a => a.RecordType == name).ToArrayAsync());
                await db.SaveChangesAsync();
                return ResultMessage.EmptySuccess;
            }
            catch (Exception ex)
            {
                return ResultMessage.Fail(ex.Message);
            }
        }
    }
}
