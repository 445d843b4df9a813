/*
 * Keeps a local SQLite copy of employee summaries and the sync bookkeeping for them. Database work
 * in every method except GetSyncVersionAsync runs while the instance's AsyncLock is held, on a
 * fresh ClientDataStoreContext over fullPath that is disposed before the lock is released, so no
 * context outlives a call. Bulk writes from sync go through the two MergeAsync overloads, which
 * run an SQLite update-then-insert statement per record inside one transaction; UpdateAsync and
 * the ExpressEmployeeCreatedOperation handler reuse that path. The activation handlers set
 * IsActive on a row already stored, and the sync methods delegate to DbSyncHelper under a fixed
 * entry name.
 */
using Microsoft.EntityFrameworkCore;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviVan.Employees;
using Yummy.Employees;
using Yummy.Logging;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.DataStore
{
    public class EmployeeDataStore : IEmployeeLocalStore
    {
        /// <summary>
        /// Database file path handed to every ClientDataStoreContext this class creates; it is set
        /// once in the constructor and never changed.
        /// </summary>
        private readonly string fullPath;

        /// <summary>
        /// Serialises database access by calls on this instance only; other store instances are not
        /// coordinated by it, and a method holding it must not call another method here that takes
        /// it.
        /// </summary>
        private readonly AsyncLock mutex = new AsyncLock();

        private readonly ILoggerFacade logger;

        /// <summary>
        /// Key passed to DbSyncHelper to select this store's sync time and version entry.
        /// </summary>
        private const string syncEntryName = "employee";

        public EmployeeDataStore(string path, ILoggerFacade logger)
        {
            fullPath = path;
            this.logger = logger;
        }

        /// <summary>
        /// Returns null when no row has the id; the row is read untracked because it is only
        /// converted by SqliteEmployee.ToEmployee and never saved back.
        /// </summary>
        public async Task<EmployeeSummary> Get(int employeeId)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {

                    SqliteEmployee? pp = await db.Employee.AsNoTracking().FirstOrDefaultAsync(a => a.EmployeeId == employeeId);
                    if (pp is null)
                        return null;
                    return SqliteEmployee.ToEmployee(pp);
                }
            }
        }


    #region ChangeTrackingMergeableStore
        /// <summary>
        /// Applies a batch of change-tracking records in input order inside one transaction:
        /// deletes remove the row by EmployeeId, inserts and updates both become the upsert, and
        /// any other Operation value matches no case and is skipped. If any statement throws, the
        /// whole batch is rolled back, the error logged and false returned; an empty batch commits
        /// nothing and returns true.
        /// </summary>
        public async Task<bool> MergeAsync(IEnumerable<ChangeTrackingRecord<EmployeeSummary>> employeeTrackingRecords)
        {
            // The UPDATE runs first; SQLite's changes() then reports how many rows it touched, so
            // the INSERT's SELECT yields a row only when the update matched none. For example,
            // with EmployeeId 42 absent the update touches 0 rows, changes() = 0 is true and the
            // row is inserted; with 42 present changes() is 1 and the insert adds nothing.
            // ExecuteSqlRawAsync binds the {n} placeholders as parameters in argument order, and
            // {0} serves both statements.
            string upsertSQL = @"
                                    Update [Employee]
                                        Set
                                            FirstName = {1},
                                            LastName = {2},
                                            KnownAs = {3},
                                            IsActive = {4},
                                            ContractorId = {5},
                                            RecruiterId = {6},
                                            WorkerId = {7}
                                        Where EmployeeId = {0};
                                    Insert into [Employee]( 
                                            EmployeeId,FirstName,LastName,
                                            KnownAs,IsActive,ContractorId,
                                            RecruiterId, WorkerId)
                                    Select {0},{1},{2},{3},{4},{5},{6},{7}
                                    WHERE (Select Changes() = 0);
                               ";

            // Deleting an id with no row affects nothing and raises no error, so a repeated delete
            // record does no harm to the batch.
            string deleteSql = @"
                                Delete from [Employee]
                                Where EmployeeId = {0}
                            ";

            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    // One transaction makes the batch all-or-nothing; without it SQLite would
                    // commit each ExecuteSqlRawAsync on its own and a failure mid-loop would leave
                    // the earlier records applied.
                    using (var transaction = db.Database.BeginTransaction())
                    {
                        try
                        {
                            foreach (var r in employeeTrackingRecords)
                            {
                                // Delete records also need Value set, because the row to delete is
                                // found by Value.EmployeeId.
                                var employee = r.Value;
                                switch (r.Operation)
                                {
                                    case ChangeTrackingRecord<EmployeeSummary>.DeleteOperation:
                                        await db.Database.ExecuteSqlRawAsync(deleteSql,
                                            employee.EmployeeId);
                                        break;
                                    case ChangeTrackingRecord<EmployeeSummary>.InsertOperation:
                                    case ChangeTrackingRecord<EmployeeSummary>.UpdateOperation:
                                        await db.Database.ExecuteSqlRawAsync(upsertSQL,
                                            employee.EmployeeId,
                                            employee.FirstName,
                                            employee.LastName,
                                            employee.KnownAs,
                                            employee.IsActive,
                                            employee.ContractorId,
                                            employee.RecruiterId,
                                            employee.WorkerId);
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
        /// Upserts plain summaries with the same statement as the change-tracking overload but
        /// never deletes, so rows for employees missing from things stay in the table. The batch is
        /// one transaction: a throw rolls every earlier upsert back, is logged and returns false.
        /// </summary>
        public async Task<bool> MergeAsync(IEnumerable<EmployeeSummary> things)
        {
            // Same update-then-insert-when-changes()-is-0 pattern: each summary updates the row
            // with its EmployeeId or, if none exists, inserts it.
            string upsertSQL = @"
                                    Update [Employee]
                                        Set
                                            FirstName = {1},
                                            LastName = {2},
                                            KnownAs = {3},
                                            IsActive = {4},
                                            ContractorId = {5},
                                            RecruiterId = {6},
                                            WorkerId = {7}
                                        Where EmployeeId = {0};
                                    Insert into [Employee]( 
                                            EmployeeId,FirstName,LastName,
                                            KnownAs,IsActive,ContractorId,
                                            RecruiterId,WorkerId)
                                    Select {0},{1},{2},{3},{4},{5},{6},{7}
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
                            foreach (var thing in things)
                            {
                                await db.Database.ExecuteSqlRawAsync(upsertSQL,
                                    thing.EmployeeId,
                                    thing.FirstName,
                                    thing.LastName,
                                    thing.KnownAs,
                                    thing.IsActive,
                                    thing.ContractorId,
                                    thing.RecruiterId,
                                    thing.WorkerId);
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
        /// Goes through MergeAsync, so an employee not yet stored is inserted rather than ignored,
        /// and the result is that merge's success flag.
        /// </summary>
        public async Task<bool> UpdateAsync(EmployeeSummary thing)
        {
            return await MergeAsync(new List<EmployeeSummary>() { thing });
        }

        /// <summary>
        /// Reads every row untracked and converts the whole array in a single
        /// SqliteEmployee.ToManyEmployees call.
        /// </summary>
        public async Task<IEnumerable<EmployeeSummary>> GetAllAsync()
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {

                    var Employees = await db.Employee.AsNoTracking().ToArrayAsync();
                    return SqliteEmployee.ToManyEmployees(Employees);
                }
            }
        }

        /// <summary>
        /// Plain inserts through the change tracker, not an upsert. The conversion and
        /// SaveChangesAsync both sit inside the try, so a failure in either is logged and returns
        /// false; EF Core saves in its own transaction, so a failed save writes none of the batch.
        /// </summary>
        public async Task<bool> InsertManyAsync(IEnumerable<EmployeeSummary> things)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        var storageEmployees = SqliteEmployee.FromManyEmployees(things);

                        db.Employee.AddRange(storageEmployees);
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
        /// Deletes all employee rows inside a transaction but leaves the sync time and version
        /// alone; in this class those are removed only by ClearSyncInfo.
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
                                    Delete from Employee
                               ";

                            await db.Database.ExecuteSqlRawAsync(sql);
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

        /// <summary>
        /// Removes thing's row; an employee not held locally changes nothing.
        /// </summary>
        public async Task<bool> RemoveAsync(EmployeeSummary thing)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    try
                    {
                        // The affected row count is discarded, so true is returned whether or not
                        // a row matched; only a thrown error gives false.
                        await db.Database.ExecuteSqlRawAsync("Delete from Employee Where EmployeeId = {0}", thing.EmployeeId);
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

        #region Bus
        /// <summary>
        /// Sets IsActive false on the stored row. The row is loaded tracked, unlike the readers
        /// above, so SaveChangesAsync detects the change and writes it. SingleOrDefaultAsync throws
        /// if more than one row matches, and that exception is not caught here, so it reaches the
        /// caller.
        /// </summary>
        public async Task ConsumeAsync(IEnvelope<DeactivateEmployeeCommand> message)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    var emp = await db.Employee
                        .SingleOrDefaultAsync(a =>
                            a.EmployeeId == message.TBody.EmployeeId);
                    if (emp is not null)
                    {
                        emp.IsActive = false;
                    }
                    else
                    {
                        // A missing row is only logged; nothing is inserted, so the command has no
                        // lasting effect for that id.
                        logger.Error(
                            $"Deactivated employee {message.TBody.EmployeeId} is not present in the local database, must be sync error");
                        return;
                    }
                    await db.SaveChangesAsync();
                    return;
                }
            }
        }

        /// <summary>
        /// Mirror of the deactivation handler that sets IsActive true; the same tracked load,
        /// single-match rule and log-and-return for a missing row apply.
        /// </summary>
        public async Task ConsumeAsync(IEnvelope<EmployeeActivatedEvent> message)
        {
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    var emp = await db.Employee
                        .SingleOrDefaultAsync(a =>
                            a.EmployeeId == message.TBody.EmployeeId);
                    if (emp is not null)
                    {
                        emp.IsActive = true;
                    }
                    else
                    {
                        logger.Error(
                            $"Activated employee {message.TBody.EmployeeId} is not present in the local database, must be sync error");
                        return;
                    }
                    await db.SaveChangesAsync();
                    return;
                }
            }
        }

        /// <summary>
        /// Builds the employee as active. WorkerId is copied from an existing row, if any, so the
        /// upsert keeps it. Holds the mutex only for that read, because MergeAsync takes it and
        /// AsyncLock is not reentrant. The bool result of the merge is discarded, so a failed merge
        /// leaves only a log entry.
        /// </summary>
        public async Task ConsumeAsync(IEnvelope<ExpressEmployeeCreatedOperation> message)
        {
            var emp = message.TBody;
            SqliteEmployee? existing;
            using (await mutex.LockAsync())
            {
                using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
                {
                    existing = await db.Employee.AsNoTracking().FirstOrDefaultAsync(a => a.EmployeeId == emp.EmployeeId);
                }
            }
            // Names, contractor and recruiter come from the message, not from the stored row, so
            // an existing row's values for them are overwritten by the merge.
            var se = new SqliteEmployee()
            {
                EmployeeId = emp.EmployeeId,
                ContractorId = emp.ContractorId,
                FirstName = emp.FirstName,
                LastName = emp.LastName,
                KnownAs = emp.KnownAs,
                IsActive = true,
                RecruiterId = emp.RecruiterId
            };
            if (existing is not null)
                se.WorkerId = existing.WorkerId;
            // SqliteEmployee.ToEmployee turns the built row into the EmployeeSummary shape that
            // MergeAsync takes.
            await MergeAsync(new EmployeeSummary[] { SqliteEmployee.ToEmployee(se) });
        }

        #endregion Bus

        #region SyncInfo


        /// <summary>
        /// Any helper result whose Success is not true becomes null rather than an exception, so
        /// callers see a failed read the same way as an absent value.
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
        /// Removes this store's sync entry through the helper and hands its ResultMessage straight
        /// back; employee rows are untouched.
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
        /// instance; a result whose Success is not true again becomes null.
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
        /// Stores the time and version together under syncEntryName in one helper call.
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

    }
}
