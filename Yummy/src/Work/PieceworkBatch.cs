/*
 * Describes a batch of piecework done on one work date under one activity at a fixed unit rate,
 * together with the employee records that belong to it. PieceworkBatch is the domain form, and its
 * only state change after construction is the approval flag. PieceworkBatchDto has public setters
 * and a parameterless constructor so it can be filled step by step. Its ToReal method turns it
 * into a PieceworkBatch and refuses while no records have been given.
 */
using System;
using System.Collections.Generic;

namespace Yummy.Work
{
    public class PieceworkBatch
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

        public IEnumerable<CustomPieceworkRecord> Records { get; private set; }

        public int? LocationId { get; private set; }

        public PieceworkBatch(Guid batchId, string description, DateTime workDate, string unit, decimal rate, decimal lunchTime,
            int activityId, bool isApproved, DateTimeOffset startedAt, DateTimeOffset finishedAt, string creator,
            string stationName, DateTimeOffset createdAt, IEnumerable<CustomPieceworkRecord> records, int? locationId)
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
            // A null records argument becomes an empty array, so Records is never null on a
            // constructed batch.
            Records = records ?? Array.Empty<CustomPieceworkRecord>();
            LocationId = locationId;
        }

        /// <summary>
        /// Approve and UnApprove set IsApproved outright without checking its current value, so
        /// repeating either call leaves the same result.
        /// </summary>
        public void Approve() => IsApproved = true;

        public void UnApprove() => IsApproved = false;

    }

    public class PieceworkBatchDto
    {
        public Guid BatchId { get; set; }
        public string Description { get; set; }
        public DateTime WorkDate { get; set; }
        public string Unit { get; set; }
        public decimal Rate { get; set; }
        public decimal LunchTime { get; set; }
        public int ActivityId { get; set; }
        public bool IsApproved { get; set; }
        public DateTimeOffset StartedAt { get; set; }
        public DateTimeOffset FinishedAt { get; set; }
        public string Creator { get; set; }
        public string StationName { get; set; }
        public DateTimeOffset CreatedAt { get; set; }

        public IEnumerable<CustomPieceworkRecord> Records { get; set; }

        public int? LocationId { get; set; }

        public PieceworkBatchDto()
        {
        }

        public PieceworkBatchDto(Guid batchId, string description, DateTime workDate, string unit, decimal rate, decimal lunchTime,
            int activityId, bool isApproved, DateTimeOffset startedAt, DateTimeOffset finishedAt, string creator,
            string stationName, DateTimeOffset createdAt, IEnumerable<CustomPieceworkRecord> records, int? locationId)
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
            // Records is stored as given, with no empty-array substitution, so a null here carries
            // through to ToReal.
            Records = records;
            LocationId = locationId;
        }

        /// <summary>
        /// Throws InvalidOperationException when Records is null. An empty sequence passes the
        /// check and gives a batch with no records. Every other value is copied unchecked, so an
        /// unset DTO yields BatchId Guid.Empty and WorkDate DateTime.MinValue. The Records sequence
        /// is shared rather than copied.
        /// </summary>
        public PieceworkBatch ToReal() =>
            Records == null ?
            throw new InvalidOperationException("You got to give it some records first!") :
            new(BatchId, Description, WorkDate, Unit, Rate, LunchTime, ActivityId, IsApproved, StartedAt, FinishedAt,
                Creator, StationName, CreatedAt, Records, LocationId);

    }
}
