/*
 * Keeps field rows, each identified by FieldNumber and RowNumber and carrying a Length, in a local
 * SQLite table, plus the table's sync time. Each public method after the constructor takes this
 * instance's AsyncLock, opens a fresh ClientDataStoreContext over fullPath and works through raw
 * SQL, except GetAllAsync, which reads entities untracked. Unlike the employee stores there is no
 * merge or upsert: rows are added only by InsertManyAsync and changed only by UpdateAsync, and no
 * sync version is kept.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Agronomy;
using Microsoft.EntityFrameworkCore;
using Nito.AsyncEx;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Yummy.Sync;
using Yummy.Logging;
using Yummy.Types;

namespace GalviVan.DataStore
{
    public class FieldRowDatastore : IBasicDatastore<FieldRow>
    {
        #region Private fields

        string fullPath;
        ILoggerFacade logger;
        /// <summary>
        /// Serialises calls on this instance; every method here holds it for all of its database
        /// work.
        /// </summary>
        AsyncLock mutex = new AsyncLock();
        /// <summary>
        /// Entry name DbSyncHelper uses for this table's sync time.
        /// </summary>
        const string syncEntryName = "fieldRow";

        #endregion Private fields

        #region Constructor


        public FieldRowDatastore(string fullPath, ILoggerFacade logger)
        {
            this.fullPath = fullPath;
            this.logger = logger;
        }

        #endregion Constructor

        #region IBasicDatastore

        /// <summary>
        /// Deletes every row inside a transaction; a throw rolls back, is logged and returns false.
        /// The sync time is kept until ClearSyncInfo is called.
        /// </summary>
        public async Task<bool> ClearAsync()
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    using (var transaction = db.Database.BeginTransaction())
                    {
                        try
                        {
                            var sql = @"
                                    Delete from [FieldRow]
                               ";

                            await db.Database.ExecuteSqlRawAsync(sql);
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            logger.Error(ex);
                            return false;
                        }
                        await db.SaveChangesAsync();
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// Deletes by the FieldNumber and RowNumber pair; a pair with no row still returns true,
        /// since the affected count is ignored.
        /// </summary>
        public async Task<bool> RemoveAsync(FieldRow thing)
        {

            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        var sql = @"
                                    Delete from [FieldRow]
                                    Where [FieldNumber] = {0}
                                    AND [RowNumber] = {1}
                               ";

                        await db.Database.ExecuteSqlRawAsync(sql, thing.FieldNumber, thing.RowNumber);


                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                        return false;
                    }
                    await db.SaveChangesAsync();
                }
            }
            return true;
        }

        /// <summary>
        /// Reads all rows untracked into a list; an empty table gives an empty list.
        /// </summary>
        public async Task<IEnumerable<FieldRow>> GetAllAsync()
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    var db_employees = db.FieldRow.AsNoTracking();
                    List<FieldRow> employees = await db_employees.ToListAsync();

                    return employees;
                }
            }
        }

        /// <summary>
        /// Plain INSERTs, one per row, in one transaction: if any throws, the rows inserted earlier
        /// in this call are rolled back, the error logged and false returned. There is no upsert,
        /// so what a pair already stored does depends on the table's constraints.
        /// </summary>
        public async Task<bool> InsertManyAsync(IEnumerable<FieldRow> rows)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    using (var transaction = db.Database.BeginTransaction())
                    {
                        try
                        {
                            foreach (var row in rows)
                            {
                                var sql = @"
                                    Insert into [FieldRow]([FieldNumber],[RowNumber],[Length])
                                    Values({0},{1},{2})
                               ";

                                await db.Database.ExecuteSqlRawAsync(sql, row.FieldNumber, row.RowNumber, row.Length);


                            }
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            logger.Error(ex);
                            return false;
                        }

                        await db.SaveChangesAsync();
                    }
                }
            }
            return true;

        }

        /// <summary>
        /// Changes only the Length of the row matching both keys; it never inserts, and a pair with
        /// no row still returns true because the affected count is ignored.
        /// </summary>
        public async Task<bool> UpdateAsync(FieldRow thing)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        // Placeholders bind in argument order, so {2} is Length even though it
                        // appears first in the SQL.
                        var sql = @"
                                    Update [FieldRow]
                                    Set 
                                        [Length] = {2}
                                    Where [FieldNumber] = {0} And [RowNumber] = {1}                                        
                               ";

                        await db.Database.ExecuteSqlRawAsync(sql,
                            thing.FieldNumber, thing.RowNumber, thing.Length);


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
        /// A helper result whose Success is not true becomes null.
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
        /// Removes this table's sync entry and returns the helper's ResultMessage unchanged; field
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

        #endregion IBasicDatastore
    }
}
