/*
 * Holds one recorded performance event, with its id, time, unit, per-variant quantities and source
 * table, and exposes it as both IPerfEvent and IPieceOfWork. Only the constructor sets the values.
 */
using System;
using System.Collections.Generic;

namespace Yummy.Performance
{
    public class PerfEventRecord : IPerfEvent, IPieceOfWork
    {
        public PerfEventRecord(int recordId, DateTime recordedAt, int unitId, string unitName, IEnumerable<QuantityVariant> quantities, WorkSourceTable table)
        {
            RecordId = recordId;
            RecordedAt = recordedAt;
            UnitId = unitId;
            UnitName = unitName;
            // The sequence is stored as passed, so each later read of Quantities enumerates it
            // again.
            Quantities = quantities;
            Table = table;
        }

        public int RecordId { get; private set; }
        public DateTime RecordedAt { get; private set; }
        public int UnitId { get; private set; }
        public string UnitName { get; private set; }
        public IEnumerable<QuantityVariant> Quantities { get; private set; }
        public WorkSourceTable Table { get; private set; }
    }
}
