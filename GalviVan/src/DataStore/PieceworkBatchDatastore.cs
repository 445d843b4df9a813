/*
 * Stores piecework batches in a SQLite database, each batch with its records and each record with
 * its rows, and returns them as fully populated object graphs. Every public operation first takes
 * the same AsyncLock, then opens a fresh ClientDataStoreContext on the stored path. Calls on one
 * instance therefore run one at a time and share no tracked entities. Reads load batches, then the
 * records of each batch, then the rows of each record, and attach each layer through SetRecords
 * and SetRows. Each write runs inside its own transaction and mixes EF Core raw SQL with a
 * hand-built SqliteCommand. The four ConsumeAsync handlers let a message bus drive the add, update
 * and delete paths.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Logging;
using Yummy.Types;
using Yummy.Work;

namespace GalviVan.DataStore
{
    public class PieceworkBatchDatastore
        : IAsyncMessageConsumer<AddPieceworkBatchOperation>,
          IAsyncMessageConsumer<UpdatePieceworkBatchOperation>,
          IAsyncMessageConsumer<DeletePieceworkRecordOperation>,
          IAsyncMessageConsumer<DeletePieceworkBatchOperation>
    {
        /// <summary>
        /// Database path passed to every ClientDataStoreContext this class creates; it is set once,
        /// in the constructor.
        /// </summary>
        private string fullPath;
        private readonly ILoggerFacade logger;
        /// <summary>
        /// Held for the whole of each operation, from opening the context to commit or rollback, so
        /// no two calls on the same instance overlap; separate instances on the same path are not
        /// coordinated by it.
        /// </summary>
        private AsyncLock mutex = new AsyncLock();

        public PieceworkBatchDatastore(string path, ILoggerFacade logger)
        {
            fullPath = path;
            this.logger = logger;
        }

        /// <summary>
        /// ExecuteSqlRawAsync turns the positional placeholders into parameters, so the arguments
        /// must come in this order: record id, field number, row number, completed.
        /// </summary>
        private const string InsertRowsSql = @"
                Insert into [PieceworkRow](PieceworkRecordId,FieldNumber,RowNumber,Completed)
                Values({0},{1},{2},{3})
            ";

        /// <summary>
        /// Loads every batch with its records and their rows. It issues one query for the batches,
        /// one per batch for its records and one per record for its rows, so 3 batches of 4 records
        /// each cost 1 + 3 + 12 = 16 queries. The transaction keeps all of those reads on one
        /// snapshot; it is committed even though nothing is written.
        /// </summary>
        public async Task<IEnumerable<PieceworkLocalBatch>> GetNotesAsync()
        {
            using(await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            using (var transaction = db.Database.BeginTransaction())
            {
                try
                {
                    // AsNoTracking returns detached objects, which remain usable after the context
                    // is disposed at the end of the using block.
                    var results = await db.PiecemealNote
                        .AsNoTracking()
                        .ToArrayAsync();

                    foreach (var note in results)
                    {
                        var records = await db.Record
                            .AsNoTracking()
                            .Where(a => a.BatchId == note.BatchId)
                            .ToArrayAsync();

                        foreach (var r in records)
                        {
                            // This doesn't perform custom sorting, it uses
                            // whatever the default from the DB is
                            var rows = await db.PieceworkRow
                                .AsNoTracking()
                                .Where(a => a.PieceworkRecordId == r.RecordId)
                                .ToListAsync();

                            // Rows are matched on the record's own RecordId; a record with no
                            // stored rows gets an empty list passed to SetRows.
                            r.SetRows(rows);
                        }

                        note.SetRecords(records);
                    }

                    transaction.Commit();
                    return results;
                }
                catch (Exception ex)
                {
                    // Any failure during the reads is logged here, then rethrown unchanged to the
                    // caller.
                    transaction.Rollback();
                    logger.Error(ex);
                    throw;
                }
            }
        }
        /// <summary>
        /// Uses the same three-level loading as GetNotesAsync, for one batch only.
        /// </summary>
        public async Task<PieceworkLocalBatch> GetNoteAsync(Guid batchId)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            using (var transaction = db.Database.BeginTransaction())
            {
                try
                {
                    // SingleAsync throws when no batch has this id, so a missing batch surfaces as
                    // an exception, logged in the catch below, rather than as a null result.
                    var result = await db.PiecemealNote
                        .AsNoTracking()
                        .SingleAsync(a => a.BatchId == batchId);

                    var records = await db.Record
                        .AsNoTracking()
                        .Where(a => a.BatchId == result.BatchId)
                        .ToArrayAsync();

                    foreach (var r in records)
                    {
                        // This doesn't perform custom sorting, it uses
                        // whatever the default from the DB is
                        var rows = await db.PieceworkRow
                            .AsNoTracking()
                            .Where(a => a.PieceworkRecordId == r.RecordId)
                            .ToArrayAsync();

                        r.SetRows(rows);
                    }

                    result.SetRecords(records);
                    transaction.Commit();
                    return result;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    logger.Error(ex);
                    throw;
                }
            }
        }
        /// <summary>
        /// Loads the records of one batch with their rows, without a transaction or try/catch, so
        /// failures propagate without being logged. An unknown batch id yields an empty array, not
        /// an error.
        /// </summary>
        public async Task<IEnumerable<LocalPieceworkRecord>> GetRecordsAsync(Guid batchId)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                var results = await db.Record
                    .AsNoTracking()
                    .Where(a => a.BatchId == batchId)
                    .ToArrayAsync();

                foreach (var r in results)
                {
                    var rows = await db.PieceworkRow
                        .AsNoTracking()
                        .Where(a => a.PieceworkRecordId == r.RecordId)
                        .ToArrayAsync();

                    r.SetRows(rows);
                }
                return results;
            }
        }
        /// <summary>
        /// Returns every record in the store, regardless of batch, each with its rows; this costs
        /// one query plus one per record.
        /// </summary>
        public async Task<IEnumerable<LocalPieceworkRecord>> GetAllRecordsAsync()
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            {
                var results = await db.Record
                    .AsNoTracking()
                    .ToArrayAsync();

                foreach (var r in results)
                {
                    var rows = await db.PieceworkRow
                        .AsNoTracking()
                        .Where(a => a.PieceworkRecordId == r.RecordId)
                        .ToArrayAsync();

                    r.SetRows(rows);
                }
                return results;
            }
        }

        /// <summary>
        /// Upserts a batch and its records in one transaction. The batch row is written first.
        /// Incoming records are then split by RecordId: those the database already has are updated
        /// and have their rows replaced, and the rest are inserted under a database-assigned id.
        /// Stored records that are absent from note.Records are left as they are.
        /// </summary>
        public async Task AddOrUpdateNoteAsync(PieceworkLocalBatch note)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            using (var transaction = await db.Database.BeginTransactionAsync())
            {
                try
                {
                    // The update and the insert run as one script. changes() reports the rows
                    // touched by the preceding UPDATE, so the INSERT fires only when no batch with
                    // this BatchId existed. Argument positions matter here. {12},
                    // PieceworkRecordType, appears only in the insert, so an existing batch keeps
                    // its stored type. {3} is the current time rather than a value taken from the
                    // note.
                    await db.Database.ExecuteSqlRawAsync(@"
                                    Update [PiecemealNote]
                                        Set
                                            WorkDate = {1},
                                            CreatedAt = {2},
                                            LastEdited = {3},
                                            Unit = {4},
                                            Description = {5},
                                            ActivityId = {6},
                                            IsFinalised = {7},
                                            Rate = {8},
                                            StartTime = {9},
                                            EndTime = {10},
                                            LunchTime = {11},
                                            LocationId = {13}
                                        Where BatchId = {0};

                                    Insert into [PiecemealNote](BatchId,
                                                                WorkDate,
                                                                CreatedAt,
                                                                LastEdited,
                                                                Unit,
                                                                Description,
                                                                ActivityId,
                                                                IsFinalised,
                                                                Rate,
                                                                StartTime,
                                                                EndTime,
                                                                LunchTime,
                                                                PieceworkRecordType,
                                                                LocationId)
                                    Select {0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12},{13}
                                    WHERE (Select Changes() = 0);
                               ", note.BatchId,
                                  note.WorkDate,
                                  note.CreatedAt,
                                  DateTimeOffset.Now,
                                  note.Unit,
                                  note.Description,
                                  note.ActivityId,
                                  note.IsFinalised,
                                  note.Rate,
                                  note.StartTime,
                                  note.EndTime,
                                  note.LunchTime,
                                  note.PieceworkRecordType,
                                  note.LocationId
                        )
                        ;

                    // A record whose RecordId matches no stored row is treated as new. The lookup
                    // is not limited to this batch, so an id stored under any batch counts as
                    // existing.
                    var incomingIds = note.Records.Select(a => a.RecordId).ToArray();

                    // Split the records into those that already exist
                    //  and those that need to be added
                    var currentRecords = await db.Record
                        .AsNoTracking()
                        .Where(a => incomingIds.Contains(a.RecordId))
                        .ToArrayAsync();

                    // This list starts as a copy of all incoming records, and the loop moves each
                    // one whose id was found into existingRecords. With incoming ids 5, 7 and 9
                    // where only 5 is stored, 5 goes to existingRecords while 7 and 9 remain to be
                    // inserted.
                    var remainingNoteRecords = new List<LocalPieceworkRecord>(note.Records);
                    var existingRecords = new List<LocalPieceworkRecord>();

                    foreach (var noteRec in note.Records)
                    {
                        foreach (var currentRec in currentRecords)
                        {
                            // The match is on RecordId only. break stops at the first hit, and
                            // Remove takes this same instance out of the copy.
                            if (noteRec.RecordId == currentRec.RecordId)
                            {
                                remainingNoteRecords.Remove(noteRec);
                                existingRecords.Add(noteRec);
                                break;

                            }
                        }
                    }

                    // If we have been able to identify any records that
                    //  already exist within the database, they need to have
                    //  their data updated accordingly
                    if (existingRecords.Count() != 0)
                    {
                        // Each existing record is updated in place, then its rows are replaced
                        // wholesale: every stored row for the record is deleted and the incoming
                        // rows are inserted. Rows dropped from the incoming list therefore
                        // disappear, and an empty Rows list leaves the record with no rows.
                        foreach (var r in existingRecords)
                        {
                            // BatchId comes from the record, not from note, and the match is on
                            // RecordId alone, so a record stored under another batch moves to
                            // whichever batch the record names.
                            await db.Database.ExecuteSqlRawAsync(@"
                                    Update [PiecemealRecord]
                                        Set
                                            BatchId = {1},
                                            EmployeeId = {2},
                                            Quantity = {3},
                                            LunchTime = {4},
                                            StartTime = {5},
                                            FinishTime = {6}
                                        Where RecordId = {0}
                               ", r.RecordId,
                                    r.BatchId,
                                    r.EmployeeId,
                                    r.Quantity,
                                    r.LunchTime,
                                    r.StartTime,
                                    r.FinishTime);

                            await db.Database.ExecuteSqlRawAsync(
                              @"
                                Delete from [PieceworkRow]
                                Where PieceworkRecordId = {0}
                            ",
                              r.RecordId
                            );

                            foreach (var row in r.Rows)
                            {
                                await db.Database.ExecuteSqlRawAsync(
                                    @"
                                        Insert into PieceworkRow(PieceworkRecordId,FieldNumber,RowNumber, Completed)
                                        Values({0},{1},{2},{3})
                                    ",
                                    r.RecordId,
                                    row.FieldNumber,
                                    row.RowNumber,
                                    row.Completed
                                );
                            }
                        }
                    }

                    // If we remain with some records, they probably need to be inserted into the database
                    if (remainingNoteRecords.Count() != 0)
                    {
                        // A raw command lets the same statement batch return last_insert_rowid(),
                        // the id SQLite assigned to the new record, which its rows then need.
                        foreach (var remainingRecord in remainingNoteRecords)
                        {
                            using var command = db.Database.GetDbConnection().CreateCommand();

                            // Microsoft.Data.Sqlite rejects a command on a connection with an open
                            // transaction unless the command is enlisted in it. Attaching the EF
                            // transaction also keeps this insert inside the rollback.
                            command.Transaction = db.Database.CurrentTransaction.GetDbTransaction();
                            // RecordId is not in the column list, so SQLite assigns it; the
                            // incoming record's RecordId is not used and is not updated on the
                            // object.
                            command.CommandText = @"
                Insert into PiecemealRecord(BatchId,EmployeeId,Quantity,LunchTime,StartTime,FinishTime)
                Values(@BatchId,@EmployeeId,@Quantity,@LunchTime,@StartTime,@FinishTime);

                Select last_insert_rowid();
            ";

                            command.Parameters.Add(new SqliteParameter("@BatchId", remainingRecord.BatchId)
                            {
                                DbType = DbType.Guid
                            });
                            command.Parameters.Add(new SqliteParameter("@EmployeeId", remainingRecord.EmployeeId)
                            {
                                DbType = DbType.Int32
                            });
                            command.Parameters.Add(new SqliteParameter("@Quantity", remainingRecord.Quantity)
                            {
                                DbType = DbType.Decimal
                            });
                            // A null property is mapped to DBNull.Value, because
                            // Microsoft.Data.Sqlite does not send a parameter whose Value is plain
                            // null as SQL NULL.
                            command.Parameters.Add(new SqliteParameter("@LunchTime", (object?)remainingRecord.LunchTime ?? DBNull.Value)
                            {
                                DbType = DbType.Double,
                                IsNullable = true
                            });

                            command.Parameters.Add(new SqliteParameter("@StartTime", (object?)remainingRecord.StartTime ?? DBNull.Value)
                            {
                                DbType = DbType.DateTime,
                                IsNullable = true
                            });

                            command.Parameters.Add(new SqliteParameter("@FinishTime", (object?)remainingRecord.FinishTime ?? DBNull.Value)
                            {
                                DbType = DbType.DateTime,
                                IsNullable = true
                            });

                            // ExecuteScalarAsync returns the first column of the first result row,
                            // here the value of the final SELECT.
                            var id = await command.ExecuteScalarAsync();

                            // SQLite integers come back boxed as Int64, so the cast unboxes
                            // directly; a boxed value of any other type would throw
                            // InvalidCastException.
                            long longId = (long)id;

                            // A non-positive id aborts the whole upsert, because the throw lands
                            // in the catch below, which rolls back the batch and every record
                            // already written.
                            if (longId <= 0)
                            {
                                throw new Exception("You are an idiot and it didn't work");
                            }

                            // Rows are keyed on longId, the newly assigned database id, not on
                            // remainingRecord.RecordId.
                            foreach (var row in remainingRecord.Rows)
                            {
                                await db.Database.ExecuteSqlRawAsync(
                                    @"
                                        Insert into PieceworkRow(PieceworkRecordId,FieldNumber,RowNumber, Completed)
                                        Values({0},{1},{2},{3})
                                    ",
                                    longId,
                                    row.FieldNumber,
                                    row.RowNumber,
                                    row.Completed
                                );
                            }
                        }
                    }

                    // Nothing is persisted until this commit, so an exception anywhere above
                    // undoes the batch row, the record updates and the inserts together.
                    await transaction.CommitAsync();
                }
                catch (Exception ex)
                {
                    // The error is logged before the rollback and then rethrown, so the message
                    // consumer or direct caller still sees the failure.
                    logger.Error(ex);
                    await transaction.RollbackAsync();
                    throw;
                }
            }
        }
        /// <summary>
        /// Inserts one record through EF change tracking, then its rows through raw SQL, all in one
        /// transaction. SaveChangesAsync runs before the row inserts so that the rows use the
        /// RecordId the record holds after saving. The commit comes after the try/catch and is
        /// reached only when no exception was thrown.
        /// </summary>
        public async Task AddRecordAsync(LocalPieceworkRecord record)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            using (var transaction = await db.Database.BeginTransactionAsync())
            {
                try
                {
                    await db.Record.AddAsync(record);
                    await db.SaveChangesAsync();
                    foreach (var row in record.Rows)
                    {
                        await db.Database.ExecuteSqlRawAsync(InsertRowsSql,
                            record.RecordId,
                            row.FieldNumber,
                            row.RowNumber,
                            row.Completed);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    await transaction.RollbackAsync();
                    throw;
                }
                await transaction.CommitAsync();
            }
        }
        /// <summary>
        /// Deletes the record with this id. An id that matches nothing deletes zero rows and still
        /// commits without error. The statement touches only the PiecemealRecord table.
        /// </summary>
        public async Task DeleteRecordAsync(int recordId)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            using (var transaction = db.Database.BeginTransaction())
            {
                try
                {
                    string sql = @"Delete from [PiecemealRecord]
                                      Where RecordId = {0}";

                    await db.Database.ExecuteSqlRawAsync(sql, recordId);

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    logger.Error(ex);
                    throw;
                }
            }
        }
        /// <summary>
        /// Deletes the batch row with this id, and as in DeleteRecordAsync an unknown id is not an
        /// error. The statement removes rows from PiecemealNote only.
        /// </summary>
        public async Task DeleteBatchAsync(Guid batchId)
        {
            using (await mutex.LockAsync())
            using (var db = new ClientDataStoreContext(fullPath))
            using (var transaction = db.Database.BeginTransaction())
            {
                try
                {
                    string sql = @"Delete from [PiecemealNote]
                                      Where BatchId = {0}";

                    await db.Database.ExecuteSqlRawAsync(sql, batchId);

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    logger.Error(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Add and update messages both route to the same upsert, so an add for an existing batch
        /// updates it and an update for a missing batch inserts it.
        /// </summary>
        public async Task ConsumeAsync(IEnvelope<AddPieceworkBatchOperation> message)
        {
            await AddOrUpdateNoteAsync(message.TBody.Note);
        }

        public async Task ConsumeAsync(IEnvelope<UpdatePieceworkBatchOperation> message)
        {
            await AddOrUpdateNoteAsync(message.TBody.Note);
        }

        /// <summary>
        /// Delete messages pass their id straight through, and each call takes the same lock as a
        /// direct caller would.
        /// </summary>
        public async Task ConsumeAsync(IEnvelope<DeletePieceworkRecordOperation> message)
        {
            await DeleteRecordAsync(message.TBody.RecordId);
        }

        public async Task ConsumeAsync(IEnvelope<DeletePieceworkBatchOperation> message)
        {
            await DeleteBatchAsync(message.TBody.BatchId);
        }
    }
}
