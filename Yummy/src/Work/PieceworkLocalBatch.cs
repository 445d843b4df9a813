/*
 * Locally held piecework batch whose state only this class can change: its time window, rate,
 * lunch time, activity, location, finalised flag and record type, plus the records belonging to
 * it. The constructor sets every scalar value and starts with no records, and SetRecords is the
 * only way to attach records afterwards.
 */
using System;
using System.Collections.Generic;

namespace Yummy.Work;

public class PieceworkLocalBatch
{

	public Guid BatchId { get; private set; }
	public string Description { get; private set; }
	public DateTimeOffset StartTime { get; private set; }
	public DateTimeOffset EndTime { get; private set; }
	public decimal LunchTime { get; private set; }
	public decimal Rate { get; private set; }
	public DateTime WorkDate { get; private set;}
	public DateTimeOffset CreatedAt { get; private set; }
	public DateTimeOffset LastEdited { get; private set; }
	public string? Unit { get; private set; }
	public int ActivityId { get; private set; }	
	public bool IsFinalised { get; private set; }
	public PieceworkRecordType PieceworkRecordType { get; private set; }
	public int LocationId { get; private set; }
	public IEnumerable<LocalPieceworkRecord> Records { get; private set; }

	public PieceworkLocalBatch(Guid batchId, string description, decimal rate, decimal lunchTime, DateTime workDate, DateTimeOffset createdAt, DateTimeOffset lastEdited, DateTimeOffset startTime, DateTimeOffset endTime, string unit, int activityId, bool isFinalised, PieceworkRecordType pieceworkRecordType, int locationId)
	{
		BatchId = batchId;
		Description = description;
		Rate = rate;
		LunchTime = lunchTime;
		WorkDate = workDate;
		CreatedAt = createdAt;
		LastEdited = lastEdited;
		StartTime = startTime;
		EndTime = endTime;
		Unit = unit;
		ActivityId = activityId;
		IsFinalised = isFinalised;
		PieceworkRecordType = pieceworkRecordType;
		LocationId = locationId;
		// Starts as an empty collection rather than null, so callers can enumerate Records before
		// SetRecords is called.
		Records = [];
	}

	public void SetRecords(IEnumerable<LocalPieceworkRecord> records)
	{
		// Copies the input into a new list, so a lazy query is evaluated once and later changes to
		// the caller's collection do not alter the batch.
		Records = new List<LocalPieceworkRecord>(records);
	}
}
