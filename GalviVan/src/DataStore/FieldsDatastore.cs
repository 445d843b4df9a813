/*
 * Keeps Field records (year, number, cultivar, grower, location, plant count, planting time and
 * name) in the local database file, along with a sync time stored under its own entry name. Each
 * operation holds this instance's async lock for its whole run and uses a context created and
 * disposed within that call. Inserts write all nine columns, and updates rewrite seven of them
 * keyed on FieldYear and FieldNumber. Insert and clear are wrapped in a transaction that is rolled
 * back on error. Update and remove are single statements that report failure by returning false
 * after logging.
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
    public class FieldsDatastore : IBasicDatastore<Field>
    {

        /// <summary>
        /// Path used to build a ClientDataStoreContext in every method; it is set once in the
        /// constructor.
        /// </summary>
        readonly string fullPath;
        /// <summary>
        /// Per-instance lock shared by every method, so an insert and a read on this object run one
        /// after the other, never interleaved.
        /// </summary>
        AsyncLock mutex = new AsyncLock();
        readonly ILoggerFacade logger;
        /// <summary>
        /// Key under which DbSyncHelper keeps this store's sync time.
        /// </summary>
        const string syncEntryName = "field";
        public FieldsDatastore(string path, ILoggerFacade logger)
        {
            this.fullPath = path;
            this.logger = logger;
        }
        public async Task<IEnumerable<Field>> GetAllAsync()
        {           
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                // ToArrayAsync makes the query finish while the context is still open. The
                // returned entities belong to a context that is disposed right after, so editing
                // them writes nothing; UpdateAsync does that.
                return await db.Field.ToArrayAsync();
            }
        }

        /// <summary>
        /// Runs all inserts in one transaction. A failure on any row, such as a constraint
        /// violation, rolls back every row of the batch, logs the exception and returns false. An
        /// empty input commits nothing and returns true.
        /// </summary>
        public async Task<bool> InsertManyAsync(IEnumerable<Field> fields)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            using (var tx = db.Database.BeginTransaction())
            {
                try
                {
                    foreach (var f in fields)
                    {
                       // Each field is a separate INSERT awaited in turn, so a batch of 100 fields
                       // runs 100 statements inside the one transaction. Placeholders {0} to {8}
                       // take the nine values after the SQL in order, each as a parameter.
                       await  db.Database.ExecuteSqlRawAsync(@"
                                    Insert into [Field](                                                     
                                                        FieldYear, FieldNumber,CultivarId,
                                                        CultivarName,GrowerId,Location,
                                                        NumPlants,PlantedAt, Name)
                                    Values({0},{1},{2},{3},{4},{5},{6},{7},{8})
                               ",
                               f.FieldYear, f.FieldNumber, f.CultivarId,
                               f.CultivarName, f.GrowerId, f.Location,
                               f.NumPlants, f.PlantedAt, f.Name
                               );
                    }
                    // The rows are already written by the raw statements above; Commit is what
                    // makes them permanent.
                    await db.SaveChangesAsync();
                    tx.Commit();
                }
                catch (Exception ex)
                {
                    // Explicit rollback before logging, so no partial batch remains.
                    tx.Rollback();
                    logger.Error(ex);
                    return false;
                }
                await db.SaveChangesAsync();
            }
            return true;
        }

        /// <summary>
        /// Overwrites every non-key column of the row whose FieldYear and FieldNumber match the
        /// argument. Without a transaction, a failure leaves the row as it was, because it is one
        /// statement.
        /// </summary>
        public async Task<bool> UpdateAsync(Field thing)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                try
                {
                    // {0} and {1} appear only in the Where clause. If the argument's key does not
                    // match a stored row, nothing changes and the method still returns true.
                    await db.Database.ExecuteSqlRawAsync(@"
                                    Update [Field]
                                    Set
                                        CultivarId = {2},
                                        CultivarName = {3},
                                        GrowerId = {4},
                                        Location = {5},
                                        NumPlants = {6},
                                        PlantedAt = {7},
                                        Name = {8}
                                    Where FieldYear = {0} and FieldNumber = {1}
                               ",
                                 thing.FieldYear, thing.FieldNumber, thing.CultivarId,
                                 thing.CultivarName, thing.GrowerId, thing.Location,
                                 thing.NumPlants, thing.PlantedAt, thing.Name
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
        /// Empties the Field table in one statement under a transaction; on error it rolls back,
        /// logs and returns false.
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
                                    Delete from [Field]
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
        /// Removes at most the rows matching the year and number of the argument. Its other
        /// properties play no part.
        /// </summary>
        public async Task<bool> RemoveAsync(Field thing)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                try
                {
                    await db.Database.ExecuteSqlRawAsync(@"
                                    Delete from [Field]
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
            }
            return true;
        }

        /// <summary>
        /// Returns null when the helper reports no success; otherwise returns the stored time.
        /// </summary>
        public async Task<DateTimeOffset?> GetSyncTimeAsync()
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                var result = await DbSyncHelper.GetSyncTimeAsync(db, syncEntryName);
                return result.Success ? result.Result : (DateTimeOffset?)null;
            }
        }

        /// <summary>
        /// Records the given time under this store's entry. There is no catch, so any failure
        /// reaches the caller.
        /// </summary>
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
                // Clears only this store's entry, identified by syncEntryName.
                return await DbSyncHelper.ClearSyncInfo(db, syncEntryName);
            }
        }
    }
}
