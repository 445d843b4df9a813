/*
 * Holds one row recording when a record type was last synchronised, with an optional version
 * number.
 */
using System;

namespace GalviVan.DataStore
{
    public class SqliteRecordSync
    {

        public int Id { get; set; }
        public string RecordType { get; set; }
        public DateTimeOffset SyncTime { get; set; }
        /// <summary>
        /// The two-argument constructor leaves this null.
        /// </summary>
        public long? Version { get; set; }

        public SqliteRecordSync() { }
        public SqliteRecordSync(string recordType, DateTimeOffset syncTime)
        {
            RecordType = recordType;
            SyncTime = syncTime;
        }

        public SqliteRecordSync(string recordType, DateTimeOffset syncTime, long? currentVersion)
        {
            RecordType = recordType;
            SyncTime = syncTime;
            Version = currentVersion;
        }
    }
}
