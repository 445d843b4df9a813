/*
 * Holds the FruitGrade list (id, description, fresh grade code and order) in the local database
 * file and tracks when it was last synced. All methods share one async lock per instance and open
 * a short-lived context on the stored path. Rows are keyed by Id: insert supplies Id explicitly,
 * and update and remove match on it. Insert and clear run in a transaction and roll back on error.
 * Every write that throws is logged and turned into a false result, while reads and sync-time
 * calls propagate exceptions.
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
    public class FruitGradeDataStore : IBasicDatastore<FruitGrade>
    {

        /// <summary>
        /// File path for every context this store opens; assigned only in the constructor.
        /// </summary>
        string fullPath;
        ILoggerFacade logger;
        const string syncEntryName = "fruitGrade";
        /// <summary>
        /// Held across each whole method, so a clear cannot interleave with an insert made through
        /// this same instance.
        /// </summary>
        AsyncLock mutex = new AsyncLock();

        public FruitGradeDataStore(string fullPath, ILoggerFacade logger)
        {
            this.fullPath = fullPath;
            this.logger = logger;
        }

        /// <summary>
        /// Removes every grade in one statement. The transaction is committed on success, and
        /// rolled back and logged, returning false, if the delete throws.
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
                                    Delete from FruitGrade
                               ");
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
        /// Deletes the row whose Id equals the argument's Id; the other properties are not
        /// consulted. An Id with no row still returns true.
        /// </summary>
        public async Task<bool> RemoveAsync(FruitGrade thing)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                try
                {
                    await db.Database.ExecuteSqlRawAsync(@"
                                    Delete from [FruitGrade]
                                    Where Id = {0}
                               ",
                                 thing.Id
                                 );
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
        public async Task<IEnumerable<FruitGrade>> GetAllAsync()
        {                  
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                // AsNoTracking skips change tracking, which this context would discard anyway when
                // it is disposed at the end of the block. ToListAsync reads every row before that
                // happens.
                return await db.FruitGrade.AsNoTracking().ToListAsync();
            }
        }

        /// <summary>
        /// Inserts every grade inside one transaction, so any failing row (for example a repeated
        /// Id that violates a key) rolls back the rows already added in this call. An empty
        /// sequence commits nothing and returns true.
        /// </summary>
        public async Task<bool> InsertManyAsync(IEnumerable<FruitGrade> fruitGrades)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            using (var tx = db.Database.BeginTransaction())
            {
                try
                {
                    foreach (var f in fruitGrades)
                    {
                       // Order is bracketed because it is an SQL keyword, and brackets make it
                       // read as a column name. The four values after the SQL fill {0} to {3} in
                       // order as parameters.
                       await  db.Database.ExecuteSqlRawAsync(@"
                                    Insert into [FruitGrade]([Id],[Description],[FreshGradeCode],[Order])
                                    Values({0},{1},{2},{3})
                               ",
                               f.Id, f.Description, f.FreshGradeCode, f.Order
                               );
                    }
                    tx.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback discards the grades inserted earlier in this call before the error
                    // is logged.
                    tx.Rollback();
                    logger.Error(ex);
                    return false;
                }
                await db.SaveChangesAsync();
            }
            return true;
        }

        /// <summary>
        /// Rewrites Description, FreshGradeCode and Order for the row with the given Id. Id itself
        /// cannot change here, and a missing Id still returns true.
        /// </summary>
        public async Task<bool> UpdateAsync(FruitGrade thing)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                try
                {
                    // {0} is the Id used only in the Where clause; {1} to {3} are the new values
                    // in argument order.
                    await db.Database.ExecuteSqlRawAsync(@"
                                    Update [FruitGrade]
                                    Set 
                                        [Description] = {1},
                                        [FreshGradeCode] = {2},
                                        [Order] = {3}
                                    Where [Id] = {0}
                               ",
                                 thing.Id, thing.Description, thing.FreshGradeCode, thing.Order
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
                // A failed helper result comes back as null, so callers see no time rather than an
                // error; exceptions are not caught.
                return result.Success ? result.Result : (DateTimeOffset?)null; 
            }
        }

        public async Task SetSyncTimeAsync(DateTimeOffset time)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                // Stores the time under the "fruitGrade" entry, with no error handling here.
                await DbSyncHelper.SetSyncTimeAsync(db, time, syncEntryName);
            }
        }

        public async Task<ResultMessage> ClearSyncInfo()
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                // Passes the helper's ResultMessage straight back to the caller.
                return await DbSyncHelper.ClearSyncInfo(db, syncEntryName);
            }
        }
    }
}
