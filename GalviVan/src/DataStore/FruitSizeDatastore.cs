/*
 * Holds the FruitSize list (id, description, fresh size code and order) in the local database file
 * and tracks its last sync time through DbSyncHelper. Each public method serializes on this
 * instance's async lock and uses a context created and disposed within the call. Id is the key:
 * insert writes it explicitly, and update and remove match on it. Insert and clear use a
 * transaction that is rolled back on error. Write failures are logged and returned as false, while
 * reads and sync calls let exceptions pass to the caller.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Nito.AsyncEx;
using System.Diagnostics.CodeAnalysis;
using Yummy.List;
using Yummy.Logging;
using Yummy.Types;

namespace GalviVan.DataStore
{
    public class FruitSizeDataStore : IBasicDatastore<FruitSize>
    {

        /// <summary>
        /// Database file path, passed to each ClientDataStoreContext created by the methods below.
        /// </summary>
        string fullPath;
        ILoggerFacade logger;
        const string syncEntryName = "fruitSize";
        /// <summary>
        /// One lock per store instance. Every method awaits it first, so calls on this object run
        /// one at a time.
        /// </summary>
        AsyncLock mutex = new AsyncLock();

        public FruitSizeDataStore(string fullPath, ILoggerFacade logger)
        {
            this.fullPath = fullPath;
            this.logger = logger;
        }

        /// <summary>
        /// Empties the FruitSize table. On success the transaction is committed; on error it is
        /// rolled back, logged and false is returned.
        /// </summary>
        public async Task<bool> ClearAsync()
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            using (var tx = db.Database.BeginTransaction())
            {
                try
                {
                    // The interpolated string has no holes, so it is the plain text Delete from
                    // FruitSize.
                    string cmd = $"Delete from FruitSize";
                    await db.Database.ExecuteSqlRawAsync(cmd);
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
        /// Deletes the row whose Id matches the argument; the other properties are ignored, and a
        /// missing Id still returns true.
        /// </summary>
        public async Task<bool> RemoveAsync(FruitSize thing)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                try
                {
                    // Inside the interpolated string the doubled braces produce a literal {0},
                    // which ExecuteSqlRawAsync then replaces with thing.Id as a parameter.
                    await db.Database.ExecuteSqlRawAsync($@"Delete from [FruitSize]
                                  Where Id = {{0}}", thing.Id);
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
        public async Task<IEnumerable<FruitSize>> GetAllAsync()
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                // No tracking is needed because the context is disposed at the end of the block.
                // The list is fully read before then.
                return await db.FruitSize.AsNoTracking().ToListAsync();
            }
        }

        /// <summary>
        /// Inserts all sizes in one transaction. Any failing insert rolls back the rows added
        /// earlier in the same call and returns false; an empty input returns true.
        /// </summary>
        public async Task<bool> InsertManyAsync(IEnumerable<FruitSize> fruitSizes)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            using (var tx = db.Database.BeginTransaction())
            {
                try
                {
                    foreach (var f in fruitSizes)
                    {
                        // One awaited INSERT per size, with Id supplied rather than generated.
                        // Order is bracketed because it is an SQL keyword.
                        await db.Database.ExecuteSqlRawAsync(@"
                                    Insert into [FruitSize]([Id],[Description],[FreshSizeCode],[Order])
                                    Values({0},{1},{2},{3})
                               ",
                               f.Id, f.Description, f.FreshSizeCode, f.Order
                               );
                    }
                    tx.Commit();
                }
                catch (Exception ex)
                {
                    // Discards any sizes inserted before the failing one, then logs the error.
                    tx.Rollback();
                    logger.Error(ex);
                    return false;
                }
                await db.SaveChangesAsync();
            }
            return true;
        }

        /// <summary>
        /// Replaces Description, FreshSizeCode and Order for the row with the given Id. The
        /// affected-row count is not checked, so an unknown Id still yields true.
        /// </summary>
        public async Task<bool> UpdateAsync(FruitSize thing)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                try
                {
                    // {0} is the Id in the Where clause, and {1} to {3} are the values set, taken
                    // in argument order.
                    await db.Database.ExecuteSqlRawAsync(@"
                                    Update [FruitSize]
                                    Set 
                                        [Description] = {1},
                                        [FreshSizeCode] = {2},
                                        [Order] = {3}
                                    Where Id = {0}
                               ",
                                 thing.Id, thing.Description, thing.FreshSizeCode, thing.Order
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

        public async Task<DateTimeOffset?> GetSyncTimeAsync()
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                var result = await DbSyncHelper.GetSyncTimeAsync(db, syncEntryName);
                // A helper result whose Success is false maps to null. Exceptions are not caught.
                return result.Success ? result.Result : (DateTimeOffset?)null; 
            }
        }

        public async Task SetSyncTimeAsync(DateTimeOffset time)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                // Saves the time under this store's "fruitSize" entry. A failure propagates to the
                // caller.
                await DbSyncHelper.SetSyncTimeAsync(db, time, syncEntryName);
            }
        }

        public async Task<ResultMessage> ClearSyncInfo()
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                // Clears only the "fruitSize" entry and returns the helper's message unchanged.
                return await DbSyncHelper.ClearSyncInfo(db, syncEntryName);
            }
        }
    }
}
