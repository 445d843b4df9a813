/*
 * Stores FieldSummary rows in a local database file through ClientDataStoreContext, and keeps a
 * sync time for them through DbSyncHelper. Every public method takes the same per-instance async
 * lock, opens a new context on the path given at construction, does its work, and disposes the
 * context before the lock is released. Writes use raw SQL with numbered placeholders instead of
 * tracked entities. Bulk insert and clear run inside a transaction, while single-row update and
 * delete do not. The four write methods log exceptions and return false, whereas reads and
 * sync-time calls let exceptions reach the caller.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Nito.AsyncEx;
using System.Diagnostics.CodeAnalysis;
using Yummy.Agronomy;
using Yummy.Logging;
using Yummy.Types;

namespace GalviVan.DataStore
{
    public class FieldSummaryDatastore : IBasicDatastore<FieldSummary>
    {

        /// <summary>
        /// Database file path handed to every new ClientDataStoreContext, so each call works on a
        /// fresh context over the same file.
        /// </summary>
        readonly string fullPath;
        /// <summary>
        /// Serializes all calls on this instance, reads included, so no two of them overlap through
        /// this object; a second instance on the same file has its own lock and is not held back by
        /// this one.
        /// </summary>
        AsyncLock mutex = new AsyncLock();
        readonly ILoggerFacade logger;
        /// <summary>
        /// Entry name passed to each DbSyncHelper call to identify this store's sync record.
        /// </summary>
        const string syncEntryName = "fieldSummary";

        public FieldSummaryDatastore(string path, ILoggerFacade logger)
        {
            fullPath = path;
            this.logger = logger;
        }
        public async Task<IEnumerable<FieldSummary>> GetAllAsync()
        {
            // The lock is taken before the context is created, so the context is disposed before
            // the lock is released at the end of the block.
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                // The array is fully read before returning, which matters because the context is
                // disposed as soon as the block exits.
                return await db.FieldSummary.ToArrayAsync();
            }
        }

        /// <summary>
        /// Inserts one row per summary. If any statement throws, the whole batch is rolled back and
        /// false is returned, so either all rows land or none do. An empty sequence commits an
        /// empty transaction and returns true.
        /// </summary>
        public async Task<bool> InsertManyAsync(IEnumerable<FieldSummary> fields)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            using (var tx = db.Database.BeginTransaction())
            {
                try
                {
                    foreach (var f in fields)
                    {
                        // ExecuteSqlRawAsync turns {0}..{4} into command parameters in argument
                        // order, so FieldYear fills {0} and Name fills {4}, and the values are
                        // sent as data rather than SQL text.
                        await db.Database.ExecuteSqlRawAsync(@"
                                    Insert into [FieldSummary](FieldYear, FieldNumber, CultivarId, Location, Name)
                                    Values({0},{1},{2},{3},{4})
                               ",
                               f.FieldYear, f.FieldNumber, f.CultivarId, f.Location,  f.Name
                               );
                    }
                    await db.SaveChangesAsync();
                    tx.Commit();
                }
                catch (Exception ex)
                {
                    // Undoes the rows inserted earlier in this call; if the third of five inserts
                    // throws, the first two are removed as well.
                    tx.Rollback();
                    logger.Error(ex);
                    return false;
                }
                await db.SaveChangesAsync();
            }
            return true;
        }

        /// <summary>
        /// Matches the row on FieldYear and FieldNumber and overwrites CultivarId, Location and
        /// Name, so the key columns cannot be changed here. The affected-row count is not checked,
        /// so a summary with no matching row still yields true.
        /// </summary>
        public async Task<bool> UpdateAsync(FieldSummary thing)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                try
                {
                    // Placeholder numbers follow argument order, not their order in the SQL: {0}
                    // and {1} are the key in the Where clause, and {2} to {4} are the values set.
                    await db.Database.ExecuteSqlRawAsync(@"
                                    Update [FieldSummary]
                                    Set
                                        CultivarId = {2},
                                        Location = {3},
                                        Name = {4}
                                    Where FieldYear = {0} and FieldNumber = {1}
                               ",
                                 thing.FieldYear, thing.FieldNumber, thing.CultivarId,
                                 thing.Location, thing.Name
                                 );
                    await db.SaveChangesAsync();
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Deletes every summary row in one statement inside a transaction. It does not call
        /// DbSyncHelper, so the stored sync time is left as it was; ClearSyncInfo resets that.
        /// </summary>
        public async Task<bool> ClearAsync()
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            using (var tx = db.Database.BeginTransaction())
            {
                try
                {
                    await db.Database.ExecuteSqlRawAsync(@"
                                    Delete from [FieldSummary]
                               ");
                    await db.SaveChangesAsync();
                    tx.Commit();
                }
                catch (Exception ex)
                {
                    tx.Rollback();
                    logger.Error(ex);
                    return false;
                }
                await db.SaveChangesAsync();
            }
            return true;
        }

        /// <summary>
        /// Deletes by the same two key columns that UpdateAsync matches on, ignoring the other
        /// properties of the argument; a key with no row still returns true.
        /// </summary>
        public async Task<bool> RemoveAsync(FieldSummary thing)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                try
                {
                    await db.Database.ExecuteSqlRawAsync(@"
                                    Delete from [FieldSummary]
                                    Where FieldYear = {0} and FieldNumber = {1}
                               ",
                                 thing.FieldYear, thing.FieldNumber
                                 );
                    await db.SaveChangesAsync();
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    return false;
                }
                await db.SaveChangesAsync();
            }
            return true;
        }

        public async Task<DateTimeOffset?> GetSyncTimeAsync()
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                var result = await DbSyncHelper.GetSyncTimeAsync(db, syncEntryName);
                // A helper result whose Success is false becomes null. Exceptions from the helper
                // or context are not caught here.
                return result.Success ? result.Result : (DateTimeOffset?)null;
            }
        }

        public async Task SetSyncTimeAsync(DateTimeOffset time)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                await DbSyncHelper.SetSyncTimeAsync(db, time, syncEntryName);
            }
        }

        public async Task<ResultMessage> ClearSyncInfo()
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                // Returns the helper's ResultMessage as it is, without logging or translating it.
                return await DbSyncHelper.ClearSyncInfo(db, syncEntryName);
            }
        }
    }
}
