/*
 * Stores BlockCell rows in a SQLite file through Entity Framework Core: whole-table reads,
 * date-windowed reads, bulk inserts, upserts, deletes and pruning, plus sync time and version
 * bookkeeping handed to DbSyncHelper. Most methods take the shared AsyncLock, open a fresh
 * ClientDataStoreContext on fullPath, do one unit of work and dispose the context, so no tracked
 * entities survive between calls. The table-changing methods catch any exception, log it and
 * return false instead of throwing. Several rows can share a CellNumber with different
 * EffectiveDate values, and the period, since and pruning queries work out each row's end from its
 * own ExpiryDate or the next row's EffectiveDate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Sqlite;
using Yummy.Logging;
using Microsoft.EntityFrameworkCore.Storage;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Yummy.Types;
using Yummy.Agronomy;
using Nito.AsyncEx;

namespace GalviVan.DataStore;

/// <summary>
/// fullPath is handed to every ClientDataStoreContext this class creates, and keepWindow sets
/// KeepWindow, which ClearOldAsync uses to pick its cutoff.
/// </summary>
public class BlockCellDatastore(string fullPath, ILoggerFacade logger, TimeSpan keepWindow) : IRegularDatastore<BlockCell, int>, ISeriousDatastore<BlockCell>
{
    /// <summary>
    /// Key passed to every DbSyncHelper call, so this table's sync time and version are read and
    /// written under one shared entry name.
    /// </summary>
    private const string syncEntryName = "blockcell";
    private readonly string fullPath = fullPath;

    private readonly ILoggerFacade logger = logger;

    // Mutex to prevent things access SQLite simultaneously; SQLite doesn't nec support that well
    readonly AsyncLock mutex = new();

    /// <summary>
    /// Only the constructor sets this here; ClearOldAsync reads it on each call, so the cutoff
    /// moves with the clock.
    /// </summary>
    public TimeSpan KeepWindow { get; private set; } = keepWindow;

    public async Task<IEnumerable<BlockCell>> GetAllAsync()
    {
        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            // Loads the whole table into a list without change tracking, so the returned entities
            // are detached from the context that is disposed right after.
            return await db.BlockCell.AsNoTracking().ToListAsync();
        }
    }

    public async Task<bool> InsertManyAsync(IEnumerable<BlockCell> things)
    {
        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            try
            {
                // AddRange only stages the rows; SaveChangesAsync writes them, so a failure such
                // as a duplicate CellId is caught below and reported as false.
                await db.BlockCell.AddRangeAsync(things);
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

    public async Task<bool> UpdateAsync(BlockCell thing)
    {
        // Placeholders follow the argument order below: {0} is CellId and is used only in the
        // WHERE, {1} to {8} are the columns set. If no row has that CellId nothing changes, and
        // the method still returns true.
        var updateSQL = @"
                                   Update [BlockCell]
                                   Set
                                        [RowId] = {1},
                                        [CellNumber] = {2},
                                        [CellName] = {3},
                                        [EffectiveDate] = {4},
                                        [ExpiryDate] = {5},
                                        [CultivarGuid] = {6},
                                        [LengthM] = {7},
                                        [PlantCount] = {8}
                                   Where CellId = {0}
            ";
        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            try
            {
                // ExecuteSqlRawAsync turns each {n} into a database parameter, so the values are
                // bound rather than pasted into the SQL text.
                await db.Database.ExecuteSqlRawAsync(updateSQL, thing.CellId, thing.RowId, thing.CellNumber, thing.CellName,
                    thing.EffectiveDate, thing.ExpiryDate, thing.CultivarGuid, thing.LengthM, thing.PlantCount);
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

    public async Task<bool> RemoveAsync(BlockCell thing)
    {
        var deleteSQL = @"
                                   Delete from [BlockCell]
                                   Where CellId = {0}
            ";
        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            try
            {
                // Deleting a CellId that is not present affects no rows and still returns true.
                await db.Database.ExecuteSqlRawAsync(deleteSQL, thing.CellId);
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

    public async Task<bool> ClearAsync()
    {
        var deleteSQL = @"
                                   Delete from [BlockCell]
                            ";
        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            try
            {
                // Removes every BlockCell row; the sync entry is written only by the DbSyncHelper
                // calls below and this statement does not reference it.
                await db.Database.ExecuteSqlRawAsync(deleteSQL);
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

    public async Task<bool> MergeAsync(IEnumerable<BlockCell> things)
    {
        // Works as an upsert in one batch: the UPDATE runs first, then SQLite's Changes() reports
        // how many rows it touched, and the INSERT only runs when that count is 0. Example: CellId
        // 12 exists, so the UPDATE changes 1 row and the INSERT is skipped; CellId 13 is new, so
        // the UPDATE changes 0 rows and the INSERT adds it.
        var upsertSQL = @"
                                   Update [BlockCell]
                                   Set
                                        [RowId] = {1},
                                        [CellNumber] = {2},
                                        [CellName] = {3},
                                        [EffectiveDate] = {4},
                                        [ExpiryDate] = {5},
                                        [CultivarGuid] = {6},
                                        [LengthM] = {7},
                                        [PlantCount] = {8}
                                   Where CellId = {0};
                                   Insert into [BlockCell](
                                         [CellId]
                                        ,[RowId]
                                        ,[CellNumber]
                                        ,[CellName]
                                        ,[EffectiveDate]
                                        ,[ExpiryDate]  
                                        ,[CultivarGuid]
                                        ,[LengthM]
                                        ,[PlantCount])
                                    Select {0},{1},{2},{3},{4},{5},{6},{7},{8}
                                    WHERE (Select Changes() = 0);
            ";

        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            // One transaction covers the whole loop, so either every entry is upserted or, on any
            // failure, the rollback below undoes the ones already run.
            using var transaction = await db.Database.BeginTransactionAsync();
            try
            {
                // An empty sequence runs no statements, commits an empty transaction and returns
                // true.
                foreach (var entry in things)
                {
                    await db.Database.ExecuteSqlRawAsync(upsertSQL, entry.CellId, entry.RowId,
                        entry.CellNumber, entry.CellName,
                    entry.EffectiveDate, entry.ExpiryDate, entry.CultivarGuid, entry.LengthM, entry.PlantCount);
                }
                await transaction.CommitAsync();
                await db.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                logger.Error(ex);
                return false;
            }
        }
    }

    public async Task<bool> DeleteAsync(IEnumerable<int> deletePKs)
    {
        // Returns before taking the lock, because an empty list would produce "in ()", which is
        // not valid SQL.
        if (!deletePKs.Any())
            return true;

        // Sqlite parameters can't be reused; this does the deed in a SQL injection safe way
        var deletedFormattedPKBlock = string.Join(",", deletePKs.Select(a => "'" + a.ToString().ToUpper() + "'").ToArray());

        var deleteSQL = @"
                                   Delete from [BlockCell]
                                   Where CellId in (" + deletedFormattedPKBlock + @")
                            ";

        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            try
            {
                await db.Database.ExecuteSqlRawAsync(deleteSQL);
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

    public async Task<IEnumerable<BlockCell>> GetPeriodAsync(DateTimeOffset start, DateTimeOffset end, int? employeeId = null)
    {
        // The inner SELECT gives each row a computed end: its own ExpiryDate if set, else the
        // EffectiveDate of the next row with the same CellNumber. When no later row shares the
        // CellNumber, the subquery returns no row, so the computed end is null even if ExpiryDate
        // is set, and the row counts as still open. Example: cell 5 has rows starting day 10 and
        // day 40, both without ExpiryDate; the day 10 row ends at day 40 and the day 40 row is
        // open.
        var cellSQL = @"
                                   Select *
                                   From [BlockCell]
                                   Where CellId in
                                   (
                                       Select CellId from
                                       (
                                             Select CellId, -- Magic below effectively works as an outer join normally would
                                                    (
                                                        Select Coalesce(a.ExpiryDate, b.EffectiveDate) as ExpiryDateCalc
                                                        From [BlockCell] b
                                                        Where a.CellNumber = b.CellNumber and b.EffectiveDate > a.EffectiveDate
                                                        Order by b.EffectiveDate
                                                        LIMIT 1
                                                    ) as ExpiryDateCalc
                                             From [BlockCell] a
                                             -- Effective date within the interval or effective date before the interval and expiry inside/after the interval
                                             Where (EffectiveDate >= {0} and EffectiveDate < {1}) OR
                                                   (EffectiveDate <= {0} AND (ExpiryDateCalc is null or ExpiryDateCalc > {0}))
                                        ) as cellIds
                                   )
                           ";

        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            // Both bounds are cut to their calendar date, so a start at 14:30 matches from
            // midnight of that day; employeeId is not used by this query.
            return await db.BlockCell.FromSqlRaw(cellSQL, start.DateTime.Date, end.DateTime.Date).AsNoTracking().ToArrayAsync();
        }
    }

    public async Task<IEnumerable<BlockCell>> GetSinceAsync(DateTimeOffset since, int? employeeId = null)
    {
        // Same computed end as GetPeriodAsync, but keeps any row that is open or ends after since.
        // Example: since is day 35, so the day 10 row ending at day 40 and the open day 40 row
        // both come back.
        var cellSQL = @"
                                   Select *
                                   From [BlockCell]
                                   Where CellId in
                                   (
                                       Select CellId from
                                       (
                                             Select CellId, -- Magic below effectively works as an outer join normally would
                                                    (
                                                        Select Coalesce(a.ExpiryDate, b.EffectiveDate) as ExpiryDateCalc
                                                        From [BlockCell] b
                                                        Where a.CellNumber = b.CellNumber and b.EffectiveDate > a.EffectiveDate
                                                        Order by b.EffectiveDate
                                                        LIMIT 1
                                                    ) as ExpiryDateCalc
                                             From [BlockCell] a
                                             -- Currently active or was active after the date
                                             Where ExpiryDateCalc is null or ExpiryDateCalc > {0}
                                        ) as cellIds
                                   )
                           ";

        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            return await db.BlockCell.FromSqlRaw(cellSQL, since.DateTime.Date).AsNoTracking().ToArrayAsync();
        }
    }

    public async Task<bool> ClearOldAsync()
    {
        // Deletes only rows with a non-null computed end earlier than the cutoff, so the newest
        // row of each CellNumber, whose computed end is null, is never removed by this query.
        var deleteSQL = @"
                                   DELETE FROM [BlockCell] WHERE CellId in
                                   (
                                       Select CellId from
                                       (
                                             Select CellId, -- Magic below effectively works as an outer apply normally would
                                                    (
                                                        Select Coalesce(a.ExpiryDate, b.EffectiveDate) as ExpiryDateCalc
                                                        From [BlockCell] b
                                                        Where a.CellNumber = b.CellNumber and b.EffectiveDate > a.EffectiveDate
                                                        Order by b.EffectiveDate
                                                        LIMIT 1
                                                    ) as ExpiryDateCalc
                                             From [BlockCell] a
                                             Where ExpiryDateCalc is not null and ExpiryDateCalc < {0}
                                        ) as oldCellsIds
                                   )
                            ";
        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            try
            {
                // Local clock minus KeepWindow; with a 30 day window and today at day 100, rows
                // whose computed end is before day 70 are deleted.
                var clearBefore = DateTime.Now - KeepWindow;
                await db.Database.ExecuteSqlRawAsync(deleteSQL, clearBefore);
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

    /// <summary>
    /// The earliest effective date held, or null when the table is empty.
    /// </summary>
    public async Task<DateTime?> GetBeginning()
    {
        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            // The table is checked for rows first so an empty table gives null instead of running
            // MinAsync over nothing; both queries run under the same lock.
            if (await db.BlockCell.AsNoTracking().AnyAsync() == false) return null;
            return await db.BlockCell.AsNoTracking().MinAsync(a => a.EffectiveDate);
        }
    }

    public async Task<DateTimeOffset?> GetSyncTimeAsync()
    {
        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            var syncInfo = await DbSyncHelper.GetSyncTimeAsync(db, syncEntryName);
            // A failed lookup from DbSyncHelper is reported as null, the same as no sync time ever
            // being stored.
            return syncInfo.Success ? syncInfo.Result : null;
        }
    }

    public async Task SetSyncTimeAsync(DateTimeOffset time)
    {
        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            // The time is written under syncEntryName while the lock is held, so it cannot
            // interleave with a table write from this instance.
            await DbSyncHelper.SetSyncTimeAsync(db, time, syncEntryName);
        }
    }

    public async Task<ResultMessage> ClearSyncInfo()
    {
        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            // Returns DbSyncHelper's ResultMessage as is, so the caller sees whether clearing the
            // entry succeeded.
            return await DbSyncHelper.ClearSyncInfo(db, syncEntryName);
        }
    }

    public async Task<long?> GetSyncVersionAsync()
    {
        using var db = new ClientDataStoreContext(fullPath);
        var result = await DbSyncHelper.GetSyncVersionAsync(db, syncEntryName);
        // As with the sync time, a failed lookup becomes null instead of an error.
        return result.Success ? result.Result : null;
    }

    public async Task SetSyncVersionAsync(DateTimeOffset time, long version)
    {
        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            // Stores the version together with its time under syncEntryName; GetSyncVersionAsync
            // reads the version back.
            await DbSyncHelper.SetSyncVersionAsync(db, time, version, syncEntryName);
        }
    }
}
