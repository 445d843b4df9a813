/*
 * Keeps a local SQLite table of hourly pay rates, matched by EmployeeId in its upserts and
 * deletes, plus that table's sync time and version. Writes arriving from sync go through the
 * MergeAsync overloads, which run an update-then-insert statement per record inside one
 * transaction, and UpdateAsync reuses that path. Database work in every method except
 * GetSyncVersionAsync runs while this instance's AsyncLock is held, on a fresh
 * ClientDataStoreContext over fullPath that is disposed before the lock is released. Sync
 * bookkeeping goes to DbSyncHelper under an entry name of its own, separate from the employee
 * store's.
 */
using Microsoft.EntityFrameworkCore;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Employees;
using Yummy.Logging;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.DataStore
{
    public class EmployeeHourlyPayRateDatastore :


        IChangeTrackingMergeableDatastore<EmployeeHourlyPayRate>

    {
        private readonly string fullPath;

        /// <summary>
        /// Serialises calls on this instance only; it is not shared with EmployeeDataStore, so
        /// calls to the two stores are not serialised against each other.
        /// </summary>
        private readonly AsyncLock mutex = new AsyncLock();

        private readonly ILoggerFacade logger;

        /// <summary>
        /// Entry name for DbSyncHelper; it differs from the employee store's, so each table keeps
        /// its own sync time and version.
        /// </summary>
        private const string syncEntryName = "employeepayrate";

        public EmployeeHourlyPayRateDatastore(string fullPath, ILoggerFacade logger)
        {
            this.fullPath = fullPath;
            this.logger = logger;
        }

        #region EmployeePayRateDatastore

        #region ChangeTrackingMergeableStore

        /// <summary>
        /// Same batch rules as the employee store's change-tracking merge: records run in input
        /// order in one transaction, deletes drop the row by EmployeeId, inserts and updates upsert
        /// the rate, other operations are skipped, and any throw rolls everything back, logs and
        /// returns false.
        /// </summary>
        public async Task<bool> MergeAsync(IEnumerable<ChangeTrackingRecord<EmployeeHourlyPayRate>> ctRecords)
        {
            // UPDATE first, then INSERT only when changes() shows the update touched no row. For
            // example, a rate of 18.50 for EmployeeId 7 with no row updates 0 rows and inserts (7,
            // 18.50), while a second merge for 7 updates that row and the insert selects nothing.
            string upsertSQL = @"
                                    Update [EmployeeHourlyPayRate]
                                        Set
                                            PayRateHourly = {1}
                                        Where EmployeeId = {0};
                                    Insert into [EmployeeHourlyPayRate](EmployeeId,PayRateHourly)
                                    Select {0},{1}
                                    WHERE (Select Changes() = 0);
                               ";

            string deleteSql = @"
                                Delete from [EmployeeHourlyPayRate]
                                Where EmployeeId = {0}
                            ";

            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    using (var transaction = db.Database.BeginTransaction())
                    {
                        try
                        {
                            foreach (var r in ctRecords)
                            {
                                // A delete record still needs Value, since its EmployeeId is what
                                // finds the row.
                                EmployeeHourlyPayRate ew = r.Value;
                                switch (r.Operation)
                                {
                                    case ChangeTrackingRecord<EmployeeHourlyPayRate>.DeleteOperation:
                                        await db.Database.ExecuteSqlRawAsync(deleteSql,
                                            ew.EmployeeId);
                                        break;
                                    case ChangeTrackingRecord<EmployeeHourlyPayRate>.InsertOperation:
                                    case ChangeTrackingRecord<EmployeeHourlyPayRate>.UpdateOperation:
                                        await db.Database.ExecuteSqlRawAsync(upsertSQL,
                                            ew.EmployeeId,
                                            ew.PayRateHourly);
                                        break;
                                }
                            }
                            await db.SaveChangesAsync();
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            logger.Error(ex);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

    #endregion ChangeTrackingMergeableStore

    #region MergeableDataStore

        /// <summary>
        /// Upserts each rate in one transaction without deleting anything, so employees absent from
        /// things keep their stored rate; a throw rolls back, logs and returns false.
        /// </summary>
        public async Task<bool> MergeAsync(IEnumerable<EmployeeHourlyPayRate> things)
        {
            string upsertSQL = @"
                                    Update [EmployeeHourlyPayRate]
                                        Set PayRateHourly = {1}
                                        Where EmployeeId = {0};
                                    Insert into [EmployeeHourlyPayRate](EmployeeId, PayRateHourly)
                                    Select {0},{1}
                                    WHERE (Select Changes() = 0);
                               ";

            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    using (var transaction = db.Database.BeginTransaction())
                    {
                        try
                        {
                            foreach (EmployeeHourlyPayRate ew in things)
                            {
                                await db.Database.ExecuteSqlRawAsync(upsertSQL,
                                    ew.EmployeeId,
                                    ew.PayRateHourly);
                            }
                            await db.SaveChangesAsync();
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            logger.Error(ex);
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        #endregion MergeableDataStore

        #region BasicDataStore

        /// <summary>
        /// Upsert through MergeAsync, so a rate for an employee without a row is inserted, not
        /// ignored.
        /// </summary>
        public async Task<bool> UpdateAsync(EmployeeHourlyPayRate thing)
        {
            return await MergeAsync(new[] { thing });
        }

        /// <summary>
        /// Returns the entity objects themselves, read untracked, with no conversion step, unlike
        /// the employee store.
        /// </summary>
        public async Task<IEnumerable<EmployeeHourlyPayRate>> GetAllAsync()
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    return await db.EmployeeHourlyPayRate.AsNoTracking().ToArrayAsync();
                }
            }
        }

        /// <summary>
        /// Adds the caller's own objects to the context as plain inserts, not upserts; a
        /// SaveChangesAsync failure is logged and returns false, with nothing from the batch
        /// written since EF Core saves in its own transaction.
        /// </summary>
        public async Task<bool> InsertManyAsync(IEnumerable<EmployeeHourlyPayRate> things)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        db.EmployeeHourlyPayRate.AddRange(things);
                        await db.SaveChangesAsync();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every rate row in a single statement without an explicit transaction; the sync
        /// time and version stay until ClearSyncInfo is called.
        /// </summary>
        public async Task<bool> ClearAsync()
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        var sql = @"
                                    Delete from [EmployeeHourlyPayRate]
                               ";

                        await db.Database.ExecuteSqlRawAsync(sql);
                        await db.SaveChangesAsync();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the rate row of thing's employee; an employee without a row changes nothing.
        /// </summary>
        public async Task<bool> RemoveAsync(EmployeeHourlyPayRate thing)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        // The affected row count is ignored, so true comes back whether or not a
                        // row was deleted.
                        await db.Database.ExecuteSqlRawAsync("Delete from [EmployeeHourlyPayRate] Where EmployeeId = {0}", thing.EmployeeId);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                        return false;
                    }
                }
            }
            return true;
        }

        #endregion BasicDataStore

        #region SyncInfo

        /// <summary>
        /// Only a helper result whose Success is true yields a time; any other becomes null.
        /// </summary>
        public async Task<DateTimeOffset?> GetSyncTimeAsync()
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    var result = await DbSyncHelper.GetSyncTimeAsync(db, syncEntryName);
                    return result.Success == true ? result.Result : null;
                }
            }
        }

        public async Task SetSyncTimeAsync(DateTimeOffset time)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    await DbSyncHelper.SetSyncTimeAsync(db, time, syncEntryName);
                }
            }
        }

        /// <summary>
        /// Clears only this store's sync entry and passes the helper's ResultMessage back; rate
        /// rows stay.
        /// </summary>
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

        /// <summary>
        /// Opens its context without taking the mutex, so it does not wait for other calls on this
        /// instance; a result whose Success is not true becomes null.
        /// </summary>
        public async Task<long?> GetSyncVersionAsync()
        {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    var result = await DbSyncHelper.GetSyncVersionAsync(db, syncEntryName);
                    return result.Success == true ? result.Result : null;
                }
        }

        /// <summary>
        /// Saves the time and version together in one helper call under this store's entry name.
        /// </summary>
        public async Task SetSyncVersionAsync(DateTimeOffset time, long version)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    await DbSyncHelper.SetSyncVersionAsync(db, time, version, syncEntryName);
                }
            }
        }
        #endregion SyncInfo 

        #endregion EmployeeHourlyPayRateDatastore
    }
}
