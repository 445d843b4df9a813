/*
 * Stores client unit pay rates in the database at fullPath. Writes use raw SQL, reads use an
 * untracked query, and DbSyncHelper keeps a sync timestamp for this table. Every public method
 * first takes the instance's async lock, then opens a new ClientDataStoreContext and disposes it
 * before the lock is released, so calls on one instance run one at a time. Write methods catch any
 * exception, log it and return false. A true result means the SQL ran without throwing, not that a
 * row changed. A row is identified by LocationId, DivisionCode, UnitName, ActivityId and
 * SessionTitle together.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Yummy.Logging;
using GalviVan.Performance;
using Yummy.Performance;
using Yummy.Types;
using System;

namespace GalviVan.DataStore
{
    public class ClientUnitPayRateDatastore : IBasicDatastore<ClientUnitPayRate>
    {
        private readonly string fullPath;
        private readonly ILoggerFacade logger;
        /// <summary>
        /// Passed to every DbSyncHelper call so this table's sync time is read, set and cleared
        /// under its own entry; the other datastores pass different names.
        /// </summary>
        private const string syncEntryName = "clientunitpayrate";

        /// <summary>
        /// The lock belongs to the instance, not the class, so it only orders overlapping calls on
        /// this object; two instances built with the same fullPath are not coordinated by it.
        /// </summary>
        readonly Nito.AsyncEx.AsyncLock mutex = new();

        public ClientUnitPayRateDatastore(string fullPath, ILoggerFacade logger)
        {
            this.fullPath = fullPath;
            this.logger = logger;
        }

        public async Task<bool> ClearAsync()
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        // One statement deletes every row; an already empty table is not an error
                        // and still returns true.
                        await db.Database.ExecuteSqlRawAsync(
                                @"
                                    Delete from [ClientUnitPayRate]
                               "
                                );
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

        public async Task<bool> RemoveAsync(ClientUnitPayRate thing)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
						// ExecuteSqlRawAsync fills {0} to {4} as database parameters taken from
						// the arguments in order, so values never enter the SQL text and the
						// argument order must match the numbers.
						var cmd =  @"
                                    Delete from [ClientUnitPayRate]
                                    Where LocationId = {0} and DivisionCode = {1} and UnitName = {2} and ActivityId = {3}
                               ";
                        // SQL "= NULL" never matches, so a blank title needs "is null". Blank
                        // includes whitespace-only, so a blank title matches either a null title
                        // or the same stored blank text. The fifth argument is passed either way.
                        cmd += string.IsNullOrWhiteSpace(thing.SessionTitle) ? "\nand (SessionTitle is null or SessionTitle = {4})" : "\nand SessionTitle = {4}";

                        // If no row matches all five values, nothing is deleted and true is still
                        // returned, because the affected-row count from this call is discarded.
                        await db.Database.ExecuteSqlRawAsync(
                                cmd,
                                thing.LocationId, thing.DivisionCode, thing.UnitName, thing.ActivityId, thing.SessionTitle
                                );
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

        public async Task<IEnumerable<ClientUnitPayRate>> GetAllAsync()
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    // ToReal turns each stored row into the returned type, and ToListAsync
                    // finishes reading before the context is disposed.
                    return await db.ClientUnitPayRate.AsNoTracking().Select(a => a.ToReal()).ToListAsync();
                }
            }
        }

        public async Task<bool> InsertManyAsync(IEnumerable<ClientUnitPayRate> ClientUnitPayRates)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    // One transaction covers the whole batch: if any INSERT throws, the rollback
                    // removes rows already inserted in this call, so the table gets all of the
                    // batch or none of it.
                    using (var transaction = db.Database.BeginTransaction())
                    {
                        try
                        {
                            // Each item takes its own INSERT round trip; an empty sequence commits
                            // an empty transaction and returns true.
                            foreach (var thing in ClientUnitPayRates)
                            {
                                await db.Database.ExecuteSqlRawAsync(
                                    @"
                                    Insert into [ClientUnitPayRate](LocationId, DivisionCode, UnitName, ActivityId, SessionTitle, Rate, PayBy)
                                    Values({0},{1},{2},{3},{4},{5},{6})
                               "
                                    ,
                                    thing.LocationId,
                                    thing.DivisionCode,
                                    thing.UnitName,
                                    thing.ActivityId,
                                    thing.SessionTitle,
                                    thing.Rate,
                                    thing.PayBy
                                    );
                            };
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            logger.Error(ex);
                            return false;
                        }
                    }
                    await db.SaveChangesAsync();
                }
            }

            return true;
        }

        public async Task<bool> UpdateAsync(ClientUnitPayRate thing)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        // Only Rate and PayBy change, and the key columns pick the row. The
                        // numbers are argument positions: Rate = {5} takes the sixth argument,
                        // thing.Rate, and PayBy = {6} the seventh, thing.PayBy.
                        var cmd = @"
                                    Update [ClientUnitPayRate]
                                    Set Rate = {5}, 
                                        PayBy = {6}
                                    Where LocationId = {0} and DivisionCode = {1} and UnitName = {2} and ActivityId = {3}
                               ";
                        // Same null rule as RemoveAsync: a blank SessionTitle matches rows whose
                        // title is null or the same blank text.
                        cmd += string.IsNullOrWhiteSpace(thing.SessionTitle) ? "\nand (SessionTitle is null or SessionTitle = {4})" : "\nand SessionTitle = {4}";

                        await db.Database.ExecuteSqlRawAsync(
                            cmd,
                        thing.LocationId,
                        thing.DivisionCode,
                        thing.UnitName,
                        thing.ActivityId,
                        thing.SessionTitle,
                        thing.Rate,
                        thing.PayBy
                        );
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

        public async Task<DateTimeOffset?> GetSyncTimeAsync()
        {
            using (await mutex.LockAsync())
            {
                using (var db = new ClientDataStoreContext(fullPath))
                {
                    var result = await DbSyncHelper.GetSyncTimeAsync(db, syncEntryName);

                    // When the helper reports failure, null is returned instead of its Result, so
                    // callers see no sync time rather than an error.
                    return result.Success ? result.Result : null;
                }
            }
        }

        /// <summary>
        /// No try block here, so an exception from the helper reaches the caller.
        /// </summary>
        public async Task SetSyncTimeAsync(DateTimeOffset time)
        {
            using (await mutex.LockAsync())
            {
                using (var db = new ClientDataStoreContext(fullPath))
                {
                    await DbSyncHelper.SetSyncTimeAsync(db, time, syncEntryName);
                }
            }
        }

        public async Task<ResultMessage> ClearSyncInfo()
        {
            using (await mutex.LockAsync())
            {
                using (var db = new ClientDataStoreContext(fullPath))
                {
                   return await DbSyncHelper.ClearSyncInfo(db, syncEntryName);

                }
            }
        }
    }
}
