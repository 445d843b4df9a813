/*
 * Stores teams in the local database as one TeamMember row per employee, keyed by TeamId, Date and
 * LocationId together. TeamMember.DisassembleTeams flattens teams into rows before writing, and
 * AssembleTeams groups rows back into teams after reading. Most methods take the instance's
 * AsyncLock and then open a new ClientDataStoreContext on fullPath for that one call. Besides
 * insert, update, remove and clear, the store answers date-range queries that can be narrowed to
 * teams containing one employee. It also merges batches without overwriting existing rows, purges
 * rows older than KeepWindow, and records a sync time and version under the "team" entry.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Logging;
using Yummy.Picking;
using Yummy.Types;

namespace GalviVan.DataStore
{
    public class TeamDataStore
        : ISeriousDatastore<Team>
        , IMergeableDatastore<Team>
        , IBasicDatastore<Team>
    {
        private readonly string fullPath;
        private readonly ILoggerFacade logger;
        /// <summary>
        /// Non-reentrant lock shared by this instance's methods; a method that holds it must not
        /// await another public method of this class.
        /// </summary>
        private readonly AsyncLock mutex = new AsyncLock();
        /// <summary>
        /// DbSyncHelper keeps this store's sync time and version under this entry name, apart from
        /// other stores' names such as "tagnumber".
        /// </summary>
        private const string syncEntryName = "team";

        public TeamDataStore(string fullPath, ILoggerFacade logger, TimeSpan keepWindow)
        {
            this.fullPath = fullPath;
            this.logger = logger;
            KeepWindow = keepWindow;
        }

        /// <summary>
        /// Age limit used by ClearOldAsync: rows dated before now minus this span are deleted. Only
        /// the constructor sets it.
        /// </summary>
        public TimeSpan KeepWindow { get; private set; }

        public async Task<IEnumerable<Team>> GetAllAsync()
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    var all = await db.TeamMember.AsNoTracking().ToArrayAsync();
                    // The table holds one row per member, so the rows are grouped back into Team
                    // objects before being returned.
                    var assembled = TeamMember.AssembleTeams(all);

                    return assembled;
                }
            }
        }

        public async Task<bool> InsertManyAsync(IEnumerable<Team> things)
        {
            // Conversion runs before the lock is taken, so only database work happens inside the
            // locked section; each resulting TeamMember becomes one inserted row.
            var converted = TeamMember.DisassembleTeams(things);

            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    // One transaction covers the whole batch. A failing row rolls back every row
                    // already inserted from this call and the method returns false. An empty batch
                    // commits nothing and returns true.
                    using (var dbContextTransaction = db.Database.BeginTransaction())
                    {
                        try
                        {
                            foreach (TeamMember thing in converted)
                            {
                                string sql = @"
                                    Insert into [TeamMember]([TeamId],[Date],[LocationId],[EmployeeId])
                                    Values({0},{1},{2},{3})
                               ";
                                await db.Database.ExecuteSqlRawAsync(sql, thing.TeamId, thing.Date, thing.LocationId, thing.EmployeeId);
                            }
                            dbContextTransaction.Commit();
                        }
                        catch (Exception error)
                        {
                            dbContextTransaction.Rollback();
                            logger.Error(error);
                            return false;
                        }
                    }

                    // This call sits after the transaction block and outside the try, so an
                    // exception raised here reaches the caller instead of becoming false.
                    await db.SaveChangesAsync(); // janky!
                }
            }

            return true;
        }

        public async Task<bool> ClearAsync()
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        string sql = @"
                                    Delete from [TeamMember]
                               ";
                        // Removes every member row, and therefore every team, in one statement.
                        await db.Database.ExecuteSqlRawAsync(sql);
                    }
                    catch (Exception error)
                    {
                        logger.Error(error);
                        return false;
                    }
                    
                    await db.SaveChangesAsync(); // janky!
                }
            }

            return true;
        }

        public async Task<bool> RemoveAsync(Team thing)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        // A team is identified by TeamId, Date and LocationId together. For
                        // example, TeamId 5 at location 2 on one day loses all its member rows,
                        // while TeamId 5 on any other day or location keeps its rows.
                        string sql = @"
                                    Delete from [TeamMember]
                                    Where [TeamId] = {0}
                                        AND [Date] = {1}
                                        AND [LocationId] = {2}
                               ";
                        await db.Database.ExecuteSqlRawAsync(sql, thing.TeamId, thing.Date, thing.LocationId);
                    }
                    catch (Exception error)
                    {
                        logger.Error(error);
                        return false;
                    }

                    await db.SaveChangesAsync(); // janky!
                }
            }

            return true;
        }

        public async Task<bool> UpdateAsync(Team thing)
        {
            // Delete-then-insert replaces the whole member list: employees no longer in thing lose
            // their rows, and new employees get rows.
            var converted = TeamMember.DisassembleTeam(thing);
            string removeSql = @"
                                    Delete from [TeamMember]
                                    Where [TeamId] = {0}
                                        AND [Date] = {1}
                                        AND [LocationId] = {2}
                               ";
            string insertSql = @"
                                    Insert into [TeamMember]([TeamId],[Date],[LocationId],[EmployeeId])
                                    Values({0},{1},{2},{3})
                               ";

            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    // Both steps share a transaction, so if an insert fails the delete is rolled
                    // back too and the team keeps its old members. If converted is empty, only the
                    // delete runs.
                    using (var dbContextTransaction = db.Database.BeginTransaction())
                    {
                        try
                        {
                            await db.Database.ExecuteSqlRawAsync(removeSql, thing.TeamId, thing.Date, thing.LocationId);

                            foreach (TeamMember item in converted)
                            {
                                await db.Database.ExecuteSqlRawAsync(insertSql, item.TeamId, item.Date, item.LocationId, item.EmployeeId);
                            }

                            dbContextTransaction.Commit();
                        }
                        catch (Exception error)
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

        public async Task<DateTimeOffset?> GetSyncTimeAsync()
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    ResultMessage<DateTimeOffset?> timeResult = await DbSyncHelper.GetSyncTimeAsync(db, syncEntryName);
                    return (timeResult.Success) ? timeResult.Result : null;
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

        public async Task<long?> GetSyncVersionAsync()
        {
            ClientDataStoreContext db = new ClientDataStoreContext(fullPath);
            try
            {
                ResultMessage<long?> timeResult = await DbSyncHelper.GetSyncVersionAsync(db, syncEntryName);
                // When the helper reports failure, this returns null instead of throwing. The
                // context is disposed in finally either way.
                return (timeResult.Success) ? timeResult.Result : null;
            }
            finally
            {
                db?.Dispose();
            }
        }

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

        public async Task<IEnumerable<Team>> GetSinceAsync(DateTimeOffset since, int? employeeId = null)
        {
            // The end bound is DateTimeOffset.Now, which GetPeriodAsync cuts to today's date at
            // midnight.
            return await GetPeriodAsync(since, DateTimeOffset.Now, employeeId);
        }

        /// <summary>
        /// With employeeId set, the CTE picks the TeamId, Date and LocationId of each team in the
        /// range that includes that employee. The join back to TeamMember then returns every member
        /// row of those teams, not only the employee's own. For example, if employees 7 and 9 share
        /// team 5 at location 2 on one day, asking for 7 returns both rows. Without employeeId,
        /// every row in the range is returned. Both bounds are inclusive and use only the date part
        /// of start and end, so an end time of 14:30 becomes midnight of that day.
        /// </summary>
        public async Task<IEnumerable<Team>> GetPeriodAsync(DateTimeOffset start, DateTimeOffset end, int? employeeId = null)
        {
            // uses [TeamMember] column as database enforced sub-query
            string empSql = @"
                    With a as(Select [TeamId],[Date],[LocationId]
                              From [TeamMember]
                              Where [Date] >= {0}
                              And [Date] <= {1}
                              And [EmployeeId] = {2})
                    Select a.TeamId,a.Date,a.LocationId,t.EmployeeId
                    From a
                    left join [TeamMember] as t on a.TeamId = t.TeamId 
                    AND a.Date = t.Date
                    AND a.LocationId = t.LocationId
                    ";

            string noEmpSql = @"
                    Select [TeamId],[Date],[LocationId],[EmployeeId]
                    From [TeamMember]
                    Where [Date] >= {0} and [Date] <= {1}
                    ";

            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    // FromSqlRaw results map onto the TeamMember entity, which is why both queries
                    // select exactly TeamId, Date, LocationId and EmployeeId.
                    TeamMember[] team;
                    if (employeeId.HasValue)
                    {
                        team = await db.TeamMember.FromSqlRaw(empSql,start.Date,end.Date, employeeId).AsNoTracking().ToArrayAsync();
                    }
                    else
                    {
                        team = await db.TeamMember.FromSqlRaw(noEmpSql, start.Date, end.Date).AsNoTracking().ToArrayAsync();
                    }

                    return TeamMember.AssembleTeams(team);
                }
            }
        }

        public async Task<bool> ClearOldAsync()
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        string sql = @"
                                    Delete from [TeamMember]
                                    Where [Date] < {0}
                               ";
                        // Unlike GetPeriodAsync, this boundary keeps the time of day. With a
                        // KeepWindow of 30 days and a run at 10:00, the boundary is 10:00 thirty
                        // days earlier, so rows dated at midnight on that day are deleted too.
                        var boundary = DateTime.Now - KeepWindow;
                        await db.Database.ExecuteSqlRawAsync(sql, boundary);
                    }
                    catch (Exception error)
                    {
                        logger.Error(error);
                        return false;
                    }

                    await db.SaveChangesAsync(); // janky!
                }
            }

            return true;
        }

        public async Task<System.DateTime?> GetBeginning()
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    // Checking Any first makes an empty table return null instead of running
                    // MinAsync over no rows. The two queries both run under the lock.
                    if (await db.TeamMember.AsNoTracking().AnyAsync() == false) return null;
                    return await db.TeamMember.AsNoTracking().MinAsync(a => a.Date);
                }
            }
        }

        public async Task<bool> MergeAsync(IEnumerable<Team> things)
        {
            var converted = TeamMember.DisassembleTeams(things);

            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    using (var dbContextTransaction = db.Database.BeginTransaction())
                    {
                        try
                        {
                            foreach (TeamMember thing in converted)
                            {
                                // SQLite's INSERT OR IGNORE skips any row whose insert would break
                                // a table constraint, such as an existing key, and leaves the
                                // stored row as it is. Unlike InsertManyAsync, such a row does not
                                // fail the batch; other errors still roll back the whole call.
                                string sql = @"
                                    INSERT OR IGNORE into [TeamMember]([TeamId],[Date],[LocationId],[EmployeeId])
                                    Values({0},{1},{2},{3})
                               ";
                                await db.Database.ExecuteSqlRawAsync(sql, thing.TeamId, thing.Date, thing.LocationId, thing.EmployeeId);
                            }
                            dbContextTransaction.Commit();
                        }
                        catch (Exception error)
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

        public async Task<bool> RemoveMemberAsync(TeamMember member)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        // Matching all four columns removes one employee's membership and leaves
                        // the team's other members in place.
                        string sql = @"
                                    Delete from [TeamMember]
                                    Where [TeamId] = {0}
                                        AND [Date] = {1}
                                        AND [LocationId] = {2}
                                        AND [EmployeeId] = {3}
                               ";
                        await db.Database.ExecuteSqlRawAsync(sql, member.TeamId, member.Date, member.LocationId, member.EmployeeId);
                    }
                    catch (Exception error)
                    {
                        logger.Error(error);
                        return false;
                    }

                    await db.SaveChangesAsync(); // janky!
                }
            }

            return true;
        }
    }
}
