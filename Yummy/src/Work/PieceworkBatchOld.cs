/*
 * Batch of piecework with the same fields, null handling and approval switches as PieceworkBatch,
 * but holding CustomPieceworkRecordOld entries, which carry no rows.
 */
using System;
using System.Collections.Generic;

namespace Yummy.Work
{
    public class PieceworkBatchOld
    {
        public Guid BatchId { get; private set; }
        public string Description { get; private set; }
        public DateTime WorkDate { get; private set; }
        public string Unit { get; private set; }
        public decimal Rate { get; private set; }
        public decimal LunchTime { get; private set; }
        public int ActivityId { get; private set; }
        public bool IsApproved { get; private set; }
        public DateTimeOffset StartedAt { get; private set; }
        public DateTimeOffset FinishedAt { get; private set; }
        public string Creator { get; private set; }
        public string StationName { get; private set; }
        public DateTimeOffset CreatedAt { get; private set; }

        public IEnumerable<CustomPieceworkRecordOld> Records { get; private set; }

        public int? LocationId { get; private set; }

        public PieceworkBatchOld(Guid batchId, string description, DateTime workDate, string unit, decimal rate, decimal lunchTime,
            int activityId, bool isApproved, DateTimeOffset startedAt, DateTimeOffset finishedAt, string creator,
            string stationName, DateTimeOffset createdAt, IEnumerable<CustomPieceworkRecordOld> records, int? locationId)
        {
            BatchId = batchId;
            Description = description;
            WorkDate = workDate;
            Unit = unit;
            Rate = rate;
            LunchTime = lunchTime;
            ActivityId = activityId;
            IsApproved = isApproved;
            StartedAt = startedAt;
            FinishedAt = finishedAt;
            Creator = creator;
            StationName = stationName;
            CreatedAt = createdAt;
            // A null records argument becomes an empty array, so Records is non-null after
            // construction and cannot be reassigned from outside the class.
            Records = records ?? Array.Empty<CustomPieceworkRecordOld>();
            LocationId = locationId;
        }

        /// <summary>
        /// Approval is the only state this type changes after construction. Each call sets the flag
        /// outright, whatever its current value.
        /// </summary>
        public void Approve() => IsApproved = true;

        public void UnApprove() => IsApproved = false;

    }
}
