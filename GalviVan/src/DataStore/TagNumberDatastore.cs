/*
 * Keeps TagNumber rows in a local database reached through ClientDataStoreContext, and also stores
 * the table's last sync time through DbSyncHelper. Every method first takes the instance's
 * AsyncLock and then opens a new context on fullPath, which is disposed when the call ends. As a
 * result, calls on one instance run one at a time and share no tracked entities. Writes use raw
 * SQL with {0}-style placeholders, which EF Core sends as parameters. Write failures are logged
 * and returned as false instead of being thrown.
 */
using Microsoft.EntityFrameworkCore;
using Nito.AsyncEx;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Logging;
using Yummy.Types;
using Yummy.Work;

namespace GalviVan.DataStore
{
    public class TagNumberDatastore : IBasicDatastore<TagNumber>
    {
        /// <summary>
        /// Each call opens its own context on this path; the store keeps no open connection between
        /// calls.
        /// </summary>
        private readonly string fullPath;
        private readonly ILoggerFacade logger;
        /// <summary>
        /// AsyncLock is not reentrant, so a method that holds it must not await another public
        /// method of this class, or it will wait on itself.
        /// </summary>
        private readonly AsyncLock mutex = new AsyncLock();
        /// <summary>
        /// DbSyncHelper keeps this table's sync information under this entry name, apart from the
        /// "team" entry used by TeamDataStore.
        /// </summary>
        private const string syncEntryName = "tagnumber";

        public TagNumberDatastore(string fullPath, ILoggerFacade logger)
        {
            this.fullPath = fullPath;
            this.logger = logger;
        }

        public async Task<IEnumerable<TagNumber>> GetAllAsync()
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    // AsNoTracking returns detached objects, so a caller's changes to them are not
                    // saved unless the object is passed back through UpdateAsync.
                    var all = await db.TagNumber.AsNoTracking().ToListAsync();

                    return all;
                }
            }
        }

        public async Task<bool> ClearAsync()
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        // Deletes every row in one statement; running it on an empty table is not
                        // an error and still returns true.
                        string sql = @"
                                    Delete from TagNumber
                               ";
                        await db.Database.ExecuteSqlRawAsync(sql);
                        await db.SaveChangesAsync(); // janky!
                    }
                    catch (System.Exception error)
                    {
                        // A failure is logged and reported only through the false return value.
                        logger.Error(error);
                        return false;
                    }
                }
            }

            return true;
        }

        public async Task<bool> RemoveAsync(TagNumber thing)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        string sql = @"
                                    Delete from [TagNumber]
                                    Where Id = {0}
                               ";
                        // Matches on Id alone; the affected-row count is not checked, so an Id
                        // with no matching row still returns true.
                        await db.Database.ExecuteSqlRawAsync(sql, thing.Id);
                        await db.SaveChangesAsync(); // janky!
                    }
                    catch (System.Exception error)
                    {
                        logger.Error(error);
                        return false;
                    }
                }
            }

            return true;
        }

        public async Task<bool> InsertManyAsync(IEnumerable<TagNumber> things)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    // All inserts share one transaction. If any statement fails, Rollback undoes
                    // the rows already inserted from this call and the method returns false, so
                    // the table never keeps part of a batch. An empty batch commits nothing and
                    // returns true.
                    using (var dbContextTransaction = db.Database.BeginTransaction())
                    {
                        try
                        {
                            foreach (TagNumber thing in things)
                            {
                                string sql = @"
                                    Insert into [TagNumber](Id,Number,EmployeeId,Region)
                                    Values({0},{1},{2},{3})
                               ";
                                await db.Database.ExecuteSqlRawAsync(sql, thing.Id, thing.Number, thing.EmployeeId, thing.Region);
                            }
                            dbContextTransaction.Commit();
                        }
                        catch (System.Exception error)
                        {
                            dbContextTransaction.Rollback();
                            logger.Error(error);
                            return false;
                        }
                    }

                    await db.SaveChangesAsync(); // janky!
                }
            }

            return true;
        }

        public async Task<bool> UpdateAsync(TagNumber thing)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        // Placeholders follow the argument order with Id first, so {0} lands in
                        // the Where clause and {1} to {3} fill the columns. An Id that matches no
                        // row changes nothing and still returns true.
                        string sql = @"
                                    Update [TagNumber]
                                    Set 
                                        Number = {1},
                                        EmployeeId = {2},
                                        Region = {3}
                                    Where Id = {0}
                               ";
                        await db.Database.ExecuteSqlRawAsync(sql, thing.Id, thing.Number, thing.EmployeeId, thing.Region);
                        await db.SaveChangesAsync(); // janky!
                    }
                    catch (System.Exception error)
                    {
                        logger.Error(error);
                        return false;
                    }
                }
            }

            return true;
        }

        public async Task<System.DateTimeOffset?> GetSyncTimeAsync()
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    ResultMessage<System.DateTimeOffset?> timeResult = await DbSyncHelper.GetSyncTimeAsync(db, syncEntryName);
                    // When the helper reports failure, this returns null instead of throwing.
                    return (timeResult.Success) ? timeResult.Result : null;
                }
            }
        }

        public async Task SetSyncTimeAsync(System.DateTimeOffset time)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    await DbSyncHelper.SetSyncTimeAsync(db, time, syncEntryName);
                }
            }
        }

        public async Task<ResultMessage> ClearSyncInfo()
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    return await DbSyncHelper.ClearSyncInfo(db, syncEntryName);
                }
            }
        }
    }
}
