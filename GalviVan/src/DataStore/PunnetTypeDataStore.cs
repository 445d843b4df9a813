/*
 * Provides SQLite-backed storage of punnet types through Entity Framework Core, plus the time of
 * the last sync for that table. Every method first takes this instance's async lock and then opens
 * a fresh ClientDataStoreContext on the stored path, so calls on one store run one at a time and
 * no context is reused. Deletes and updates run raw SQL, while inserts go through the DbSet.
 * Failures are logged and reported as false rather than thrown, except in the read and sync-time
 * methods.
 */
using Microsoft.EntityFrameworkCore;
using Nito.AsyncEx;
using GalviVan.DataStore;
using Yummy.List;
using Yummy.Logging;
using Yummy.Types;

namespace GalviVan.DataStore;

/// <summary>
/// Writes and reads are serialised per instance, so two stores opened on the same path do not block
/// each other.
/// </summary>
public class PunnetTypeDataStore : IBasicDatastore<PunnetType>
{
    public PunnetTypeDataStore(string path, ILoggerFacade logger)
    {
        fullPath = path;
        this.logger = logger;
    }

    public async Task<bool> ClearAsync()
    {
        // The lock is taken before the context is created, so a waiting caller holds no open
        // connection.
        using (await mutex.LockAsync())
        using (var db = new ClientDataStoreContext(fullPath))
        {
            // The delete runs inside an explicit transaction; if it throws, the rollback leaves
            // the table as it was and false is returned.
            using (var t = db.Database.BeginTransaction())
                try
                {
                    const string SQL = @"Delete from PunnetType";
                    await db.Database.ExecuteSqlRawAsync(SQL);
                    t.Commit();
                }
                catch (Exception e)
                {
                    t.Rollback();
                    logger.Error(e);
                    return false;
                }

            await db.SaveChangesAsync();
        }

        return true;
    }
    
    /// <summary>
    /// Only PunnetTypeId of the argument is used, and true is returned even when no row had that
    /// id, since the affected-row count is not read.
    /// </summary>
    public async Task<bool> RemoveAsync(PunnetType thing)
    {
        using (await mutex.LockAsync())
        using (var db = new ClientDataStoreContext(fullPath))
        {
            try
            {
                const string SQL = @"Delete from PunnetType
                                Where PunnetTypeId = {0}";
                // The {0} placeholder is bound by EF Core as a parameter rather than spliced into
                // the text.
                await db.Database.ExecuteSqlRawAsync(SQL, thing.PunnetTypeId);
            }
            catch (Exception e)
            {
                logger.Error(e);
                return false;
            }
            await db.SaveChangesAsync();
        }

        return true;
    }
    public async Task<IEnumerable<PunnetType>> GetAllAsync()
    {
        using (await mutex.LockAsync())
        using (var db = new ClientDataStoreContext(fullPath))
        {
            // AsNoTracking returns detached entities, which suits a context that is disposed
            // straight after the query.
            return await db.PunnetType.AsNoTracking()
                .ToArrayAsync();
        }
    }

    public async Task<bool> InsertManyAsync(IEnumerable<PunnetType> things)
    {
        using (await mutex.LockAsync())
        using (var db = new ClientDataStoreContext(fullPath))
        {
            try
            {
                // If saving fails, for example on a duplicate key, nothing from this batch is kept
                // because the context is discarded.
                db.PunnetType.AddRange(things);
                await db.SaveChangesAsync();
                return true;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return false;
            }
        }
    }

    public async Task<bool> UpdateAsync(PunnetType thing)
    {
        using (await mutex.LockAsync())
        using (var db = new ClientDataStoreContext(fullPath))
        {
            try
            {
                // Placeholder numbers match the argument order below: {0} is the id in the Where
                // clause and {1} to {13} are the columns in the order listed. Adding a column
                // means appending both a placeholder and an argument at the same position.
                const string SQL = @"Update [PunnetType]
                                Set
                                    [Description] = {1},
                                    [DefaultTrayCount] = {2},
                                    [Archived] = {3},
                                    [DisplayOrder] = {4},
                                    [FreshInnerUnitCode] = {5},
                                    [FreshOuterUnitCode] = {6},
                                    [IsSeconds] = {7},
                                    [PayPerTray] = {8},
                                    [PayslipDesc] = {9},
                                    [Weight] = {10},
                                    [InnerContainerName] = {11},
                                    [OuterContainerName] = {12},
                                    [DivisionCode] = {13}
                                Where PunnetTypeId = {0}";
                await db.Database.ExecuteSqlRawAsync(SQL,
                    thing.PunnetTypeId,
                    thing.Description,
                    thing.DefaultTrayCount,
                    thing.Archived,
                    thing.DisplayOrder,
                    thing.FreshInnerUnitCode,
                    thing.FreshOuterUnitCode,
                    thing.IsSeconds,
                    thing.PayPerTray,
                    thing.PayslipDesc,
                    thing.Weight,
                    thing.InnerContainerName,
                    thing.OuterContainerName,
                    thing.DivisionCode
                );
                await db.SaveChangesAsync();
            }
            catch (Exception e)
            {
                logger.Error(e);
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
            // A failed lookup is reported as null, the same as having no sync time at all.
            var result = await DbSyncHelper.GetSyncTimeAsync(db, syncEntryName);
            if (!result.Success)
                return default(DateTimeOffset?);
            return result.Result;
        }
    }

    public async Task SetSyncTimeAsync(DateTimeOffset time)
    {
        using (await mutex.LockAsync())
        using (var db = new ClientDataStoreContext(fullPath))
            await DbSyncHelper.SetSyncTimeAsync(db, time, syncEntryName);
    }

    public async Task<ResultMessage> ClearSyncInfo()
    {
        using (await mutex.LockAsync())
        using (var db = new ClientDataStoreContext(fullPath))
            return await DbSyncHelper.ClearSyncInfo(db, syncEntryName);
    }

    private readonly AsyncLock mutex = new AsyncLock();
    private readonly string fullPath;
    private readonly ILoggerFacade logger;
    /// <summary>
    /// This key keeps this table's sync time apart from the other stores' entries handled by
    /// DbSyncHelper.
    /// </summary>
    private const string syncEntryName = "punnettype";
}
