/*
 * Row shape for an aggregate snapshot in the local store: the aggregate's serialised Data at a
 * given Version, with its OrgCode, optional Stream and the time it was synced.
 */
using System;
using Yummy.Central;





namespace GalviVan.EventStore
{
    public class SqliteClientSnapshot
    {
        public long         Id              { get; set; }        
        public Guid         AggregateId     { get; set; }
        public string       AggregateType   { get; set; }        
        public long         Version         { get; set; }
        public string       Data            { get; set; }
        public string       OrgCode         { get; set; }
        public int?         Stream          { get; set; }
        public DateTimeOffset SyncTime      { get; set; }

    }
}
