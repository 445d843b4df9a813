/*
 * Holds a piecework record's batch, employee, quantity and times together with its rows. RecordId
 * is publicly settable, and the rows can be replaced only through SetRows.
 */
using System;
using System.Collections.Generic;

namespace Yummy.Work
{
    public class LocalPieceworkRecord
    {
        public Guid BatchId { get; private set; }
        public int RecordId { get; set; }
        public int EmployeeId { get; private set; }
        public decimal Quantity { get; private set; }
        public float? LunchTime { get; private set; }
        public DateTime? StartTime { get; private set; }
        public DateTime? FinishTime { get; private set; }

        public IEnumerable<PieceworkRow> Rows { get; private set; }

        public LocalPieceworkRecord(Guid batchId, int recordId, int employeeId, decimal quantity, float? lunchTime, 
            DateTime? startTime, DateTime? finishTime)
        {
            BatchId = batchId;
            RecordId = recordId;
            EmployeeId = employeeId;
            Quantity = quantity;
            LunchTime = lunchTime;
            StartTime = startTime;
            FinishTime = finishTime;
            // Rows always start empty because the constructor takes no rows.
            Rows = Array.Empty<PieceworkRow>();
        }

        /// <summary>
        /// Copies the rows into a new List, so later changes to the caller's collection do not show
        /// through Rows and a lazy query runs only once. A null argument makes the List constructor
        /// throw ArgumentNullException.
        /// </summary>
        public void SetRows(IEnumerable<PieceworkRow> rows) => Rows = new List<PieceworkRow>(rows);
    }
}
