/*
 * Lock-table row: which process last claimed synchronisation, and when.
 */
using System;

namespace GalviVan.EventStore
{
    public class SqliteClientProcess
    {
        public int ProcessId { get; set; }
        
        public DateTimeOffset LastRun { get; set; }
    }
}
