/*
 * Stores objects as serialized rows in an Entity Framework Core context, keyed by a record type
 * string plus an optional Guid and an optional int key. Each call opens its own
 * ClientDataStoreContext on the stored path and disposes it before returning, so no tracked
 * entities survive between calls. Every write takes the instance's shared AsyncLock, so writes
 * through one instance run one at a time, while reads take no lock. Generic overloads use
 * typeof(T).FullName as the record type, build or rehydrate SqliteLocalRecord values, and forward
 * to string-keyed overloads. A separate Syncs set keeps a last-sync time for each record type.
 */
using Microsoft.EntityFrameworkCore;

using Nito.AsyncEx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Yummy.Logging;
using Yummy.Serialisation;
using Yummy.Types;

namespace GalviVan.DataStore
{
    /// <summary>
    /// Typed storage facade whose instances share nothing except the path and the lock; two
    /// instances on the same path each have their own lock and do not serialize against each other.
    /// </summary>
    public class SqliteDataStore
    {
        /// <summary>
        /// Passed to every ClientDataStoreContext this class creates.
        /// </summary>
        private string          fullPath;
        /// <summary>
        /// Held by every insert, update, delete, merge and sync-time write for the whole of its
        /// database work; the read methods do not take it, so a read can run while a write is in
        /// progress.
        /// </summary>
        private AsyncLock       mutex = new();
        private readonly ILoggerFacade logger;

        /// <summary>
        /// Only stores its arguments; no context is opened until the first call.
        /// </summary>
        public SqliteDataStore(string fullPath, ILoggerFacade logger)
        {
            this.fullPath  = fullPath;
            this.logger    = logger;
        }

        #region retrieve

            /// <summary>
            /// Rows are filtered by the type's full name in the query, and Rehydrate&lt;T&gt; runs
            /// in the final projection, which EF Core evaluates on the client for each fetched row;
            /// an empty list comes back when nothing matches.
            /// </summary>
            public async Task<IEnumerable<T>> GetRecordsAsync<T>()
            {
                var recordType = typeof(T).FullName;

                using var db   = new ClientDataStoreContext(fullPath);
                return await db.Records
                               .Where(a => a.RecordType == recordType)
                               .Select(a => SqliteLocalRecord.Rehydrate<T>(a))
                               .ToListAsync();
            }

            /// <summary>
            /// Returns the raw rows, tracked by a context that is already disposed by the time the
            /// caller sees them; an empty array when the type has no rows.
            /// </summary>
            public async Task<IEnumerable<SqliteLocalRecord>> GetRecordsAsync(string recordType)
            {
                using var db = new ClientDataStoreContext(fullPath);
                return await db.Records.Where(a => a.RecordType == recordType).ToArrayAsync();
            }

            /// <summary>
            /// AsNoTracking returns a detached copy; null when no row matches, and with no
            /// ordering, any one row when several share the type and Guid.
            /// </summary>
            public async Task<SqliteLocalRecord> GetAsync(string recordType, Guid guid)
            {
                using var db = new ClientDataStoreContext(fullPath);
                return await db.Records.AsNoTracking().FirstOrDefaultAsync(a => a.RecordType == recordType && a.RecordGuid == guid);
            }

            /// <summary>
            /// The same lookup as the string overload, but returns null (default for a class)
            /// instead of calling Rehydrate when nothing matches.
            /// </summary>
            public async Task<T> GetAsync<T>(Guid guid) where T : class
            {
                var recordType = typeof(T).FullName;

                using var db   = new ClientDataStoreContext(fullPath);
                var _record    = await db.Records.AsNoTracking().FirstOrDefaultAsync(a => a.RecordType == recordType && a.RecordGuid == guid);

                if (_record == null) 
                {
                    return default(T);
                }

                return SqliteLocalRecord.Rehydrate<T>(_record);
            }

            /// <summary>
            /// Matches on RecordId instead of RecordGuid; records stored without an int key are
            /// never found here.
            /// </summary>
            public async Task<T> GetAsync<T>(int id) where T : class
            {
                var recordType = typeof(T).FullName;

                using var db   = new ClientDataStoreContext(fullPath);
                var _record    = await db.Records.AsNoTracking().FirstOrDefaultAsync(a => a.RecordType == recordType && a.RecordId == id);

                if (_record == null) 
                {
                    return default;
                }

                return SqliteLocalRecord.Rehydrate<T>(_record);
            }

        #endregion

        #region update

            /// <summary>
            /// Matches on the row's database Id, not on the Guid or int key, then overwrites the
            /// type, both keys and the data from the passed record. A missing row throws a plain
            /// Exception; the using blocks still dispose the context and release the lock as it
            /// propagates.
            /// </summary>
            public async Task UpdateAsync(SqliteLocalRecord record)
            {
                using (await mutex.LockAsync())
                {
                    using (var db = new ClientDataStoreContext(fullPath))
                    {
                        // Loaded with tracking so the assignments below are detected as changes by
                        // SaveChangesAsync.
                        var r = await db.Records.FirstOrDefaultAsync(a => a.Id == record.Id);
                        if (r == null) 
                        {
                            throw new Exception("Update failed: Record not found " + record.RecordType + ":" + record.Id);
                        }

                        r.RecordGuid = record.RecordGuid;
                        r.RecordType = record.RecordType;
                        r.RecordId   = record.RecordId;
                        r.Data       = record.Data;

                        await db.SaveChangesAsync();
                    }
                }
            }

            /// <summary>
            /// Replaces only the Data string; the Guid, type and int key of the found row stay as
            /// they were.
            /// </summary>
            public async Task UpdateAsync(Guid recordGuid, string recordType, string data)
            {
                using (await mutex.LockAsync())
                {
                    using (var db = new ClientDataStoreContext(fullPath))
                    {
                        var r = await db.Records.FirstOrDefaultAsync(a => a.RecordGuid == recordGuid && a.RecordType == recordType);
                        if (r == null) 
                        {
                            throw new Exception("Update failed: Record not found " + recordType + ":" + recordGuid);
                        }

                        r.Data = data;

                        await db.SaveChangesAsync();
                    }
                }
            }

            /// <summary>
            /// Serializes the entity with Newtonsoft.Json and Utils.JsonSettings before taking the
            /// lock, so the lock covers only the database work; only Data is replaced.
            /// </summary>
            public async Task UpdateAsync<T>(T entity, Guid primaryKey)
            {
                var jsonData          = Newtonsoft.Json.JsonConvert.SerializeObject(entity, Utils.JsonSettings);
                var recordType        = typeof(T).FullName;

                using (await mutex.LockAsync())
                {
                    using (var db = new ClientDataStoreContext(fullPath))
                    {
                        var r = await db.Records.FirstOrDefaultAsync(a => a.RecordGuid == primaryKey && a.RecordType == recordType);
                        if (r == null) 
                        {
                            throw new Exception("Update failed: Record not found " + recordType + ":" + primaryKey);
                        }

                        r.Data = jsonData;

                        await db.SaveChangesAsync();
                    }
                }
            }

            /// <summary>
            /// Int-key twin of the Guid overload above: a row stored without RecordId can't be
            /// matched, and a missing row throws.
            /// </summary>
            public async Task UpdateAsync<T>(T entity, int primaryKey)
            {
                var jsonData          = Newtonsoft.Json.JsonConvert.SerializeObject(entity, Utils.JsonSettings);
                var recordType        = typeof(T).FullName;

                using (await mutex.LockAsync())
                {
                    using (var db = new ClientDataStoreContext(fullPath))
                    {
                        var r = await db.Records.FirstOrDefaultAsync(a => a.RecordId == primaryKey && a.RecordType == recordType);
                        if (r == null) 
                        {
                            throw new Exception("Update failed: Record not found " + recordType + ":" + primaryKey);
                        }

                        r.Data = jsonData;

                        await db.SaveChangesAsync();
                    }
                }
            }

            /// <summary>
            /// Takes already-serialized data, so no JSON work happens here; a missing row throws.
            /// </summary>
            public async Task UpdateAsync(int recordId, string recordType, string data)
            {
                using (await mutex.LockAsync())
                {
                    using (var db = new ClientDataStoreContext(fullPath))
                    {
                        var r = await db.Records.FirstOrDefaultAsync(a => a.RecordId == recordId && a.RecordType == recordType);
                        if (r == null) 
                        {
                            throw new Exception("Update failed: Record not found " + recordType + ":" + recordId);
                        }

                        r.Data = data;

                        await db.SaveChangesAsync();
                    }
                }
            }

        #endregion

        #region insert

            /// <summary>
            /// Builds the record through From&lt;T&gt; and forwards; no lookup for an existing row
            /// with the same key is made before the add.
            /// </summary>
            public Task InsertAsync<T>(T entity, Guid primaryKey)
            {
                var record = SqliteLocalRecord.From<T>(entity, primaryKey);
                return InsertAsync(record);
            }

            public Task InsertAsync<T>(T entity, int primaryKey)
            {
                var record = SqliteLocalRecord.From<T>(entity, primaryKey);
                return InsertAsync(record);
            }

            /// <summary>
            /// Lets the caller supply either key, both, or neither; From&lt;T&gt; decides how a
            /// null key is stored.
            /// </summary>
            public Task InsertAsync<T>(T entity, Guid? pkGuid, int? pkInt)
            {
                var record = SqliteLocalRecord.From<T>(entity, pkGuid, pkInt);
                return InsertAsync(record);
            }

            /// <summary>
            /// One Add and one SaveChangesAsync under the lock.
            /// </summary>
            public async Task InsertAsync(SqliteLocalRecord record)
            {
                using (await mutex.LockAsync())
                {
                    using (var db = new ClientDataStoreContext(fullPath))
                    {
                        db.Add(record);
                        await db.SaveChangesAsync();
                    }
                }
            }

            /// <summary>
            /// FromMany builds the records outside the lock; the result is enumerated inside
            /// InsertManyAsync while the lock is held.
            /// </summary>
            public Task InsertManyAsync<T>(IEnumerable<T> incoming, Func<T, Guid?> guidSelector, Func<T, int?> intSelector)
            {
                var records = SqliteLocalRecord.FromMany<T>(incoming, guidSelector, intSelector);
                return InsertManyAsync(records);
            }

            /// <summary>
            /// All records are staged before a single SaveChangesAsync, which EF Core runs in one
            /// transaction by default, so a failing row leaves none of the batch saved; an empty
            /// sequence stages nothing.
            /// </summary>
            public async Task InsertManyAsync(IEnumerable<SqliteLocalRecord> records)
            {
                using (await mutex.LockAsync())
                {
                    using (var db = new ClientDataStoreContext(fullPath))
                    {
                        foreach (var record in records)
                        {
                            db.Add(record);
                        }
                        await db.SaveChangesAsync();
                    }
                }
            }

        #endregion

        #region delete

            /// <summary>
            /// Resolves the record type from T and forwards to the string overload.
            /// </summary>
            public Task DeleteAsync<T>(Guid guid)
            {
                return DeleteAsync(typeof(T).FullName, guid);
            }

            /// <summary>
            /// A missing row is not an error: nothing is staged and the save writes nothing. If
            /// several rows share the key, only the first one returned is removed.
            /// </summary>
            public async Task DeleteAsync(string recordType, Guid guid)
            {
                using (await mutex.LockAsync())
                {
                    using (var db = new ClientDataStoreContext(fullPath))
                    {
                        var doomed = await db.Records.Where(a => a.RecordType == recordType && a.RecordGuid == guid).FirstOrDefaultAsync();
                        if (doomed != null) 
                        {
                            db.Remove(doomed);
                        }

                        await db.SaveChangesAsync();
                    }
                }
            }

            /// <summary>
            /// Int-key counterpart of the Guid delete above.
            /// </summary>
            public Task DeleteAsync<T>(int id)
            {
                return DeleteAsync(typeof(T).FullName, id);
            }

            /// <summary>
            /// Same rules as the Guid delete, matched on RecordId instead.
            /// </summary>
            public async Task DeleteAsync(string recordType, int id)
            {
                using (await mutex.LockAsync())
                {
                    using (var db = new ClientDataStoreContext(fullPath))
                    {
                        var doomed = await db.Records.Where(a => a.RecordType == recordType && a.RecordId == id).FirstOrDefaultAsync();
                        if (doomed != null) 
                        {
                            db.Remove(doomed);
                        }

                        await db.SaveChangesAsync();
                    }
                }
            }

            public Task DeleteRecordsAsync<T>()
            {
                return DeleteRecordsAsync(typeof(T).FullName);
            }

            /// <summary>
            /// Loads every row of the type into the context before removing them, so memory use
            /// grows with the row count; deleting a type with no rows is a no-op.
            /// </summary>
            public async Task DeleteRecordsAsync(string recordType)
            {
                using (await mutex.LockAsync())
                {
                    using (var db = new ClientDataStoreContext(fullPath))
                    {
                        var doomed = await db.Records.Where(a => a.RecordType == recordType).ToListAsync();
                        db.RemoveRange(doomed);
                        await db.SaveChangesAsync();
                    }
                }
            }

        #endregion

        #region bulk

            /// <summary>
            /// The Select is lazy, so From&lt;T&gt; runs for each entity only when ReplaceAllAsync
            /// enumerates the sequence inside the lock; the records carry no explicit key here.
            /// </summary>
            public Task ReplaceAllAsync<T>(IEnumerable<T> entities)
            {
                var recordType = typeof(T).FullName;
                var records    = entities.Select(a => SqliteLocalRecord.From<T>(a));
                return ReplaceAllAsync(recordType, records);
            }

            /// <summary>
            /// The recordType argument only chooses which rows are deleted; the new records are
            /// added whatever RecordType they carry.
            /// </summary>
            public async Task ReplaceAllAsync(string recordType, IEnumerable<SqliteLocalRecord> records)
            {
                using (await mutex.LockAsync())
                {
                    using (var db = new ClientDataStoreContext(fullPath))
                    {
                        // delete all records of this type
                        var existing = await db.Records.Where(a => a.RecordType == recordType).ToListAsync();
                        // Removals are only staged here; nothing leaves the database until the
                        // save below.
                        db.RemoveRange(existing);

                        foreach (var record in records)
                        {
                            db.Add(record);
                        }

                        // Deletes and inserts go out in one save, so if it fails the old rows stay
                        // and none of the new ones appear.
                        await db.SaveChangesAsync();
                    }
                }
            }

        #endregion

        #region merge

            /// <summary>
            /// Guid-keyed merge: rows whose Guid already exists get new data, the rest are
            /// inserted.
            /// </summary>
            public Task MergeAsync<T>(IEnumerable<T> incoming, Func<T, Guid> guidSelector)
            {
                var records = SqliteLocalRecord.FromMany<T>(incoming, guidSelector);
                return MergeOnGuidAsync(typeof(T).FullName, records);
            }

            /// <summary>
            /// Int-keyed merge with the same update-or-insert rule.
            /// </summary>
            public Task MergeAsync<T>(IEnumerable<T> incoming, Func<T, int> keySelector)
            {
                var records = SqliteLocalRecord.FromMany<T>(incoming, keySelector);
                return MergeOnIntKeyAsync(typeof(T).FullName, records);
            }


            /// <summary>
            /// Either key may be null per entity; MergeOnGuidOrIntKeyAsync decides which key a
            /// record matches on.
            /// </summary>
            public Task MergeAsync<T>(IEnumerable<T> incoming, Func<T, Guid?> guidSelector, Func<T, int?> intSelector)
            {
                var records = SqliteLocalRecord.FromMany<T>(incoming, guidSelector, intSelector);
                return MergeOnGuidOrIntKeyAsync(typeof(T).FullName, records);
            }

            /// <summary>
            /// Every incoming record must have a RecordGuid; a null one makes .Value throw before
            /// the lock is taken. Example: incoming Guids A, B, C with only A stored under this
            /// type gives one update for A and inserts for B and C.
            /// </summary>
            public async Task MergeOnGuidAsync(string recordType, IEnumerable<SqliteLocalRecord> incomingRecords)
            {
                var incomingGuids  = incomingRecords.Select(a => a.RecordGuid!.Value).ToArray();

                using (await mutex.LockAsync())
                {
                    using (var db = new ClientDataStoreContext(fullPath))
                    {
                        // One query returns which incoming Guids already exist for this type; the
                        // array is sent as a SQL IN list, so its size grows with the batch.
                        var existingGuids = await db.Records.Where(a => a.RecordType == recordType && incomingGuids.Contains(a.RecordGuid!.Value)).Select(a => a.RecordGuid!.Value).ToListAsync();

                        // Partitions the incoming records by that list; a Guid repeated in the
                        // batch but not stored lands twice in the insert set.
                        var updatingRecords = incomingRecords.Where(a => existingGuids.Contains(a.RecordGuid!.Value)).ToArray();
                        var insertingRecords = incomingRecords.Where(a => !existingGuids.Contains(a.RecordGuid!.Value)).ToArray();
                 
                        foreach (var incoming in updatingRecords)
                        {
                            // Each update loads its row separately with tracking and changes only
                            // Data; the keys of the stored row are not touched.
                            var existing = await db.Records.FirstOrDefaultAsync(a => a.RecordGuid == incoming.RecordGuid && a.RecordType == recordType);
                            if (existing == null) 
                            {
                                throw new Exception("Update failed: Record not found " + recordType + ":" + incoming.RecordGuid);
                            }

                            existing.Data = incoming.Data;
                        }

                        // Inserts and all tracked updates are written by this single save.
                        db.AddRange(insertingRecords);
                        await db.SaveChangesAsync();
                    }
                }
            }

            /// <summary>
            /// Every incoming record must have a RecordId, and .Value throws before the lock when
            /// one is null. The flow matches the Guid merge: one query for existing keys, then a
            /// split into updates and inserts.
            /// </summary>
            public async Task MergeOnIntKeyAsync(string recordType, IEnumerable<SqliteLocalRecord> incomingRecords)
            {
                var incomingKeys  = incomingRecords.Select(a => a.RecordId!.Value).ToArray();

                using (await mutex.LockAsync())
                {
                    using (var db = new ClientDataStoreContext(fullPath))
                    {
                        // The HasValue filter drops rows stored without an int key, so they never
                        // count as matches.
                        var existingKeys = await db.Records.Where(a => a.RecordType == recordType && a.RecordId.HasValue && incomingKeys.Contains(a.RecordId!.Value)).Select(a => a.RecordId!.Value).ToListAsync();

                        var updatingRecords = incomingRecords.Where(a => existingKeys.Contains(a.RecordId!.Value)).ToArray();
                        var insertingRecords = incomingRecords.Where(a => !existingKeys.Contains(a.RecordId!.Value)).ToArray();
                 
                        foreach (var incoming in updatingRecords)
                        {
                            // Loads the matching row with tracking; only its Data is replaced.
                            var existing = await db.Records.FirstOrDefaultAsync(a => a.RecordId == incoming.RecordId && a.RecordType == recordType);
                            if (existing == null) 
                            {
                                throw new Exception("Update failed: Record not found " + recordType + ":" + incoming.RecordId);
                            }

                            existing.Data = incoming.Data;
                        }

                        db.AddRange(insertingRecords);
                        await db.SaveChangesAsync();
                    }
                }
            }

            /// <summary>
            /// Matches each record first on its Guid, then on its int key, and inserts the rest,
            /// including records with neither key. Example: X(Guid g1, id 5) with g1 stored becomes
            /// a Guid update that also sets RecordId to 5; Y(no Guid, id 7) with 7 stored becomes
            /// an int update; Z(g2, id 9) with neither stored is inserted.
            /// </summary>
            public async Task MergeOnGuidOrIntKeyAsync(string recordType, IEnumerable<SqliteLocalRecord> incomingRecords)
            {
                var incomingGuids  = incomingRecords.Where(a => a.RecordGuid.HasValue).Select(a => a.RecordGuid!.Value).ToArray();
                var incomingInts  = incomingRecords.Where(a => a.RecordId.HasValue).Select(a => a.RecordId!.Value).ToArray();

                using (await mutex.LockAsync())
                {
                    using (var db = new ClientDataStoreContext(fullPath))
                    {
                        // Two lookups, one per key kind, each restricted to rows of this type that
                        // have that key set.
                        var existingGuids = await db.Records.Where(a => a.RecordType == recordType && a.RecordGuid.HasValue && incomingGuids.Contains(a.RecordGuid!.Value)).Select(a => a.RecordGuid!.Value).ToListAsync();
                        var existingInts = await db.Records.Where(a => a.RecordType == recordType && a.RecordId.HasValue && incomingInts.Contains(a.RecordId!.Value)).Select(a => a.RecordId!.Value).ToListAsync();

                        var updatingGuidRecords = incomingRecords.Where(a => a.RecordGuid.HasValue && existingGuids.Contains(a.RecordGuid!.Value)).ToArray();
                        // Records already taken by the Guid pass are excluded, so a record
                        // matching on both keys is updated once, through its Guid.
                        var updatingIntRecords = incomingRecords.Where(a => !updatingGuidRecords.Contains(a) && a.RecordId.HasValue && existingInts.Contains(a.RecordId!.Value)).ToArray();
                        var insertingRecords = incomingRecords.Where(
                            a => !updatingGuidRecords.Contains(a) && 
                                 !updatingIntRecords.Contains(a)
                        ).ToArray();
                 
                        foreach (var incoming in updatingGuidRecords)
                        {
                            var existing = await db.Records.FirstOrDefaultAsync(a => a.RecordGuid == incoming.RecordGuid && a.RecordType == recordType);
                            if (existing == null) 
                            {
                                throw new Exception("Update failed: Record not found " + recordType + ":" + incoming.RecordGuid);
                            }

                            existing.Data = incoming.Data;
                            // The int key is copied only when the incoming one is set, so a
                            // missing key never clears the stored one.
                            if (incoming.RecordId != null)
                            {
                                existing.RecordId = incoming.RecordId;
                            }
                        }

                        foreach (var incoming in updatingIntRecords)
                        {
                            var existing = await db.Records.FirstOrDefaultAsync(a => a.RecordId == incoming.RecordId && a.RecordType == recordType);
                            if (existing == null) 
                            {
                                throw new Exception("Update failed: Record not found " + recordType + ":" + incoming.RecordId);
                            }

                            existing.Data = incoming.Data;
                            // Likewise the Guid is filled in only when the incoming record has
                            // one.
                            if (incoming.RecordGuid != null)
                            {
                                existing.RecordGuid = incoming.RecordGuid;
                            }
                        }

                        // All inserts and both kinds of update are written by one save.
                        db.AddRange(insertingRecords);
                        await db.SaveChangesAsync();
                    }
                }
            }

        #endregion

        #region sync info

            /// <summary>
            /// Resolves the type name and forwards.
            /// </summary>
            public Task<DateTimeOffset?> GetSyncTimeAsync<T>()
            {
                var recordType = typeof(T).FullName;
                return GetSyncTimeAsync(recordType);
            }

            /// <summary>
            /// Null when the type has no sync row; with no ordering, any one row is read when
            /// several exist.
            /// </summary>
            public async Task<DateTimeOffset?> GetSyncTimeAsync(string recordType)
            {
                using var db = new ClientDataStoreContext(fullPath);
                return (await db.Syncs.AsNoTracking().Where(a => a.RecordType == recordType).FirstOrDefaultAsync())?.SyncTime;
            }

            /// <summary>
            /// Resolves the type name and forwards.
            /// </summary>
            public Task SetSyncTimeAsync<T>(DateTimeOffset time)
            {
                var recordType = typeof(T).FullName;
                return SetSyncTimeAsync(recordType, time);
            }

            /// <summary>
            /// Keeps at most one sync row per type: the row with the latest SyncTime is set to the
            /// new time and every other row for the type is removed; a type with no row gets a new
            /// one. Example: rows at T1 later than T2 means the T1 row takes the new time and the
            /// T2 row is deleted.
            /// </summary>
            public async Task SetSyncTimeAsync(string recordType, DateTimeOffset time)
            {
                using (await mutex.LockAsync())
                {
                    using (var db = new ClientDataStoreContext(fullPath))
                    {
                        // get rid of any extraneous data due to previous bug
                        var all = (await db.Syncs.Where(a => a.RecordType == recordType).ToArrayAsync()).OrderByDescending(a => a.SyncTime).ToArray();
                        if (all.Length > 0)
                        {
                            all[0].SyncTime = time;
                            for (var i = 1; i < all.Length; i++)
                            {
                                db.Remove(all[i]);
                            }
                        }
                        else
                        {
                            var record = new SqliteRecordSync(recordType, time);
                            db.Add(record);
                        }
                        await db.SaveChangesAsync();
                    }
                }
            }

            /// <summary>
            /// Returns the inner Task&lt;ResultMessage&gt; as a plain Task, so callers of this
            /// overload can await it but not read the result.
            /// </summary>
            public Task ClearSyncInfo<T>()
            {
                var recordType = typeof(T).FullName;
                return ClearSyncInfo(recordType);
            }

            /// <summary>
            /// Unlike the other writes, failures in the query or the save are caught and returned
            /// as ResultMessage.Fail with the exception message; creating the context sits outside
            /// the try, so errors there still throw.
            /// </summary>
            public async Task<ResultMessage> ClearSyncInfo(string recordType)
            {
                using (await mutex.LockAsync())
                {
                    using (var db = new ClientDataStoreContext(fullPath))
                    {
                        try
                        {
                            // The ordering does not change which rows go; every sync row of the
                            // type is removed, and none present still reports success.
                            var all = await db.Syncs.Where(a => a.RecordType == recordType).OrderByDescending(a => a.Version).ToArrayAsync();
                            db.RemoveRange(all);
                            await db.SaveChangesAsync();
                            return ResultMessage.EmptySuccess;
                        }
                        catch (Exception ex)
                        {
                            return ResultMessage.Fail(ex.Message);
                        }
                    }
                }
            }
        #endregion
    }
}
