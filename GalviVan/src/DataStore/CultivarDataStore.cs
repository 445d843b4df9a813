/*
 * Keeps cultivar rows in the database at fullPath behind a per-instance async lock, opening a new
 * ClientDataStoreContext for each call. Removal and update use raw SQL matched on CultivarGuid,
 * while inserts go through the EF Core model with AddRange and one SaveChangesAsync. Unlike the
 * other datastores, each write returns true from inside its try block after SaveChangesAsync, so
 * an exception from saving is also logged and turned into false. DbSyncHelper reads, sets and
 * clears the sync time under the cultivar entry name.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Yummy.Logging;
using Yummy.List;
using System;
using Yummy.Types;

namespace GalviVan.DataStore
{
    public class CultivarDataStore : IBasicDatastore<Cultivar>
    {
        private readonly string fullPath;
        private readonly ILoggerFacade logger;
        private const string syncEntryName = "cultivar";

        /// <summary>
        /// Held for every public method, including the sync-time ones, so a sync update cannot
        /// overlap a write on the same instance.
        /// </summary>
        Nito.AsyncEx.AsyncLock mutex = new();

        public CultivarDataStore(string fullPath, ILoggerFacade logger)
        {
            this.fullPath = fullPath;
            this.logger = logger;
        }

        public async Task<IEnumerable<Cultivar>> GetAllAsync()
        {
            using (await mutex.LockAsync())
            {
                using (var db = new ClientDataStoreContext(fullPath))
                {
                    // The rows are read into an array inside the using block, so the untracked
                    // entities stay usable after the context is disposed.
                    return await db.Cultivar.AsNoTracking().ToArrayAsync();
                }
            }
        }

        public async Task<bool> ClearAsync()
        {
            using (await mutex.LockAsync())
            {
                using (var db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        // No transaction is opened; the single DELETE removes every cultivar row
                        // or throws.
                        await db.Database.ExecuteSqlRawAsync(
                            @"
                        Delete From Cultivar
                    ");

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

        public async Task<bool> RemoveAsync(Cultivar thing)
        {
            using (await mutex.LockAsync())
            {
                using (var db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        // CultivarGuid is the only column matched; a Guid that is not present
                        // deletes nothing and the method still returns true.
                        await db.Database.ExecuteSqlRawAsync(
                            @"
                        Delete From [Cultivar]
                        Where CultivarGuid = {0}
                    ", 
                            thing.CultivarGuid);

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

        public async Task<bool> InsertManyAsync(IEnumerable<Cultivar> things)
        {
            using (await mutex.LockAsync())
                using (var db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        // Unlike the other tables, inserts go through change tracking: AddRange
                        // marks every cultivar as Added, and the column mapping comes from the EF
                        // Core model rather than a column list in SQL.
                        db.Cultivar.AddRange(things);

                        // One SaveChangesAsync writes the whole batch, and EF Core runs it in a
                        // transaction by default, so if any row fails none of the batch is saved.
                        // An empty sequence saves nothing and returns true.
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

        public async Task<bool> UpdateAsync(Cultivar thing)
        {
            using (await mutex.LockAsync())
                using (var db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        // Placeholders follow argument order: {0} is CultivarGuid and selects the
                        // row, and {1} to {6} replace CultivarId through Archived.
                        await db.Database.ExecuteSqlRawAsync(
                            @"
                        Update [Cultivar]
                        Set 
                            CultivarId = {1},
                            Description = {2},
                            DivisionCode = {3},
                            FreshProduceCode = {4},
                            Notes = {5},
                            Archived = {6}
                        Where CultivarGuid = {0}
                    ",
                            thing.CultivarGuid,
                            thing.CultivarId,
                            thing.Description,
                            thing.DivisionCode,
                            thing.FreshProduceCode,
                            thing.Notes,
                            thing.Archived);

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

        public async Task<DateTimeOffset?> GetSyncTimeAsync()
        {
            using (await mutex.LockAsync())
            {
                using (var db = new ClientDataStoreContext(fullPath))
                {
                    var result = await DbSyncHelper.GetSyncTimeAsync(db, syncEntryName);

                    // A failed helper result becomes null instead of an exception.
                    return result.Success ? result.Result : null;
                }
            }
        }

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
