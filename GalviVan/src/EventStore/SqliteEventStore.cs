/*
 * Stores events in a local SQLite database through EF Core, opening a new ClientEventContext for
 * each operation on the path set during construction. Construction creates the folder, points at
 * eventStore.db inside it and applies migrations, throwing if that fails. Events arrive through
 * ConsumeAsync, and Save writes them as unsynced. Sync code reads them back with
 * GetUnsynchronisedEvents and flags them with MarkAsSynchronised. OfferToSynchronise runs a lease
 * in the Process table: entries older than MaxLockAge are dropped, and the caller gets the lock
 * only if the table is empty or the caller owns the most recent entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using Yummy.Central;
using Yummy.Logging;
using Microsoft.EntityFrameworkCore;

using Yummy.Types;
using Yummy.Serialisation;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace GalviVan.EventStore
{
    public class SqliteEventStore : IClientEventStore, IAsyncMessageConsumer<IYummyEvent>        
    {
        readonly string storageFolder;
        readonly string storeName;
        readonly ILoggerFacade logger;
        string fullPath;
        /// <summary>
        /// Turns DateTimeOffset values into the provider's binary value for the raw SQL parameters
        /// below.
        /// </summary>
        readonly DateTimeOffsetToBinaryConverter dtofConverter;


        public SqliteEventStore(string storageFolder,ILoggerFacade logger)
        {
            this.storeName = "eventStore";
            this.storageFolder = storageFolder;
            this.logger = logger;
            dtofConverter = new DateTimeOffsetToBinaryConverter();
            // Runs during construction so fullPath is set before any query; a failure makes the
            // constructor throw.
            init();
        }
        

        //IClientEventStore
        public async Task<IEnumerable<EventRecord>> GetEventsFor(Guid aggregateId)
        {
            using (var db = new ClientEventContext(this.fullPath))
            {
                // The list is fully loaded before the context is disposed, so the deferred Select
                // that follows works on memory only.
                var e = await (from a in db.Events.AsNoTracking() where a.AggregateId == aggregateId orderby a.Id select a).ToListAsync();
                
                return  e.Select(a => a.ToClientEvent());
                
            }
        }

        public async Task<IEnumerable<EventRecord>> GetEventsInStream(int eventStream)
        {
            using (var db = new ClientEventContext(this.fullPath))
            {
                var e = await (from a in db.Events.AsNoTracking() where a.Stream == eventStream orderby a.Id select a).ToListAsync();
                
                return e.Select(a => a.ToClientEvent());
            }
            
        }


        //IClientEventStore
        public async Task<IEnumerable<EventRecord>> GetUnsynchronisedEvents()
        {
            using (var db = new ClientEventContext(this.fullPath))
            {
                var e = await (from a in db.Events.AsNoTracking() where a.Synced == false orderby a.Id select a).ToListAsync();
                return e.Select(a => a.ToClientEvent());
            }
        }

        public async Task MarkAsSynchronised(Guid eventId)
        {
            using (var db = new ClientEventContext(this.fullPath))
            {
                // Every row with this EventId is flagged; an unknown id changes nothing.
                var evt = await (from a in db.Events where a.EventId == eventId select a).ToListAsync();
                foreach (var s in evt)
                {
                    s.Synced = true;
                }
                await db.SaveChangesAsync();
            }
        }

        //no need for versioning here, it takes place on the Event Store Service
        //where there is only one instance to maintain the version atomically.  However,
        //this makes it truly necessary to connect to the central database after every page opening

        public async Task Save(EventRecord @event)
        {
            try
            {
                var clientEvt = SqliteClientEvent.FromClientEvent(@event, false);
                using (var db = new ClientEventContext(this.fullPath))
                {
                    db.Events.Add(clientEvt);
                    await db.SaveChangesAsync();
                }
            }
            catch (Exception e)
            {
                this.logger.Error(e);
                // Any failure is logged and rethrown as a new Exception that carries only the
                // original message text, not the original exception.
                throw new Exception("Serious I/O error. Replace this machine ASAP or you could lose data. " + e.Message);
            }
        }

        //IAsyncMessageConsumer<Yummy.Types.IYummyEvent>
        public Task ConsumeAsync(IEnvelope<Yummy.Types.IYummyEvent> message)
        {
            // Events whose body is IStayLocal are neither stored nor uploaded.
            if (message.TBody is IStayLocal)
                return Task.CompletedTask;

            var e = Yummy.Central.EventRecord.FromEnvelope(message, SerializationMethod.Json);
            return Save(e);
        }

        /// <summary>
        /// Lease lifetime in milliseconds: 40,000 ms is 40 seconds.
        /// </summary>
        public const int MaxLockAge = 40000;
        public async Task<bool> OfferToSynchronise(int processId,bool forcePermission)
        {
            using (var db = new ClientEventContext(this.fullPath))
            {
                // When not forced, at time T every entry last run before T minus 40 s is removed.
                // When forced, the cutoff is T itself, so every existing entry is removed and the
                // caller gets the lock.
                var lastOkTime = DateTimeOffset.Now.AddMilliseconds(forcePermission ? 0 : -MaxLockAge);
                
                var oldProcs = await db.Process.FromSqlRaw(OldProcessesSQL,
                                       dtofConverter.ConvertToProvider(lastOkTime)).ToListAsync();

                if (oldProcs.Count > 0)
                {
                    db.RemoveRange(oldProcs);
                    await db.SaveChangesAsync();
                }

                // Sorted most recent first, so First() is the current lock holder.
                var orderedProcs = await db.Process.FromSqlRaw(OrderedProcessesSQL).AsNoTracking().ToListAsync();

                if (orderedProcs.Count == 0)
                {
                    // The insert is already run by ExecuteSqlRawAsync, so the SaveChangesAsync
                    // that follows has nothing tracked to save.
                    await db.Database.ExecuteSqlRawAsync(InsertProcessSQL, processId, dtofConverter.ConvertToProvider(DateTimeOffset.Now));
                    await db.SaveChangesAsync();
                    return true; //no lock so i can write
                }

                // Only the owner of the most recent entry renews its LastRun. Another process with
                // a fresh entry gets false until the leader's entry is older than MaxLockAge.
                if (orderedProcs.Count > 0 && orderedProcs.First().ProcessId == processId)
                {
                    await db.Database.ExecuteSqlRawAsync(UpdateLastRunSQL, processId, dtofConverter.ConvertToProvider(DateTimeOffset.Now));
                    await db.SaveChangesAsync();
                    return true; //I have the lock
                }

                return false; //We can't acquire a lock               

            }
        }



        #region SQL queries

        /// <summary>
        /// The {0}-style placeholders become parameters when passed to FromSqlRaw or
        /// ExecuteSqlRawAsync.
        /// </summary>
        const string OldProcessesSQL = @"
                                            Select *
                                            From [Process]
                                            Where LastRun < {0}
                                         ";

        const string OrderedProcessesSQL = @"
                                                    Select *
                                                    From [Process]
                                                    Order by LastRun desc
                                                   ";

        const string InsertProcessSQL = @"
                                                    Insert into [Process](ProcessId,LastRun)
                                                    Values({0},{1})
                                                ";

        /// <summary>
        /// {0} is the process id and {1} the new time, matching the argument order in
        /// OfferToSynchronise.
        /// </summary>
        const string UpdateLastRunSQL = @"
                                                    Update [Process]
                                                    Set LastRun = {1}
                                                    Where ProcessId = {0}
                                                ";                


        #endregion

        //private


        bool ensure()
        {

            var dirInf = new DirectoryInfo(storageFolder);

            if (!dirInf.Exists)
                dirInf.Create();

            var fileName = this.storeName + ".db";

            var file = new FileInfo(Path.Combine(dirInf.FullName, fileName));
            this.fullPath = file.FullName;
            logger.LogInfo("event store {0}", file.FullName);
            try
            {
                using (var db = new ClientEventContext(file.FullName))
                {
                    // Migrate creates the database if it is missing, or applies any pending
                    // migrations to it.
                    db.Database.Migrate();
                }
                return true;
            }
            catch (Exception e)
            {
                // The full exception text, including the stack trace, is appended to the message.
                throw new Exception("Could not initialise SqlLite Client Event Store\r\n" + e.ToString());
            }
        }


        /// <summary>
        /// ensure either returns true or throws, so its result is not checked.
        /// </summary>
        void init()
        {
            ensure();
        }

        
    }
}
