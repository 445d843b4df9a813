/*
 * Models one employee's piecework entry within a batch in two forms that convert one way, from the
 * DTO to the domain type. CustomPieceworkRecord is the domain form. CustomPieceworkRecordDto
 * mirrors it field for field, adds a parameterless constructor and converts with ToReal. Both
 * constructors take Rows as optional and replace null with an empty array, so Rows is non-null
 * right after construction and only SetRows can change that.
 */
using System;
using System.Collections.Generic;

namespace Yummy.Work
{
    /// <summary>
    /// Holds quantity, work times, payslip link and audit values (modifier, time, station, action)
    /// for one employee in one batch. TimesheetRecordId and Rows are the only values that can
    /// change after construction, and only through their setters.
    /// </summary>
    public class CustomPieceworkRecord
    {
        public int Id { get; private set; }
        public Guid BatchId { get; private set; }
        public int? TimesheetRecordId { get; private set; }
        public int EmployeeId { get; private set; }
        public string Description { get; private set; }
        public decimal Quantity { get; private set; }
        public int? PayslipId { get; private set; }
        public string Modifier { get; private set; }
        public DateTimeOffset? ModifiedAt { get; private set; }
        public string ModifyStation { get; private set; }
        public string ModifyAction { get; private set; }
        public DateTime? StartTime { get; private set; }
        public DateTime? FinishTime { get; private set; }
        /// <summary>
        /// LunchTime is a float? here, while PieceworkBatch.LunchTime and WorkerTime.LunchTime are
        /// decimal, so moving a value between them needs an explicit conversion.
        /// </summary>
        public float? LunchTime { get; private set; }

        public IEnumerable<PieceworkRow> Rows { get; private set; }

        public CustomPieceworkRecord(int id, Guid batchId, int? timesheetRecordId, int employeeId, string description,
            decimal quantity, int? payslipId, string modifier = null, DateTimeOffset? modifiedAt = null, string modifyStation = null,
            string modifyAction = null, DateTime? startTime = null, DateTime? finishTime = null, float? lunchTime = null, 
            IEnumerable<PieceworkRow> rows = null)
        {
            Id = id;
            BatchId = batchId;
            TimesheetRecordId = timesheetRecordId;
            EmployeeId = employeeId;
            Description = description;
            Quantity = quantity;
            PayslipId = payslipId;
            Modifier = modifier;
            ModifiedAt = modifiedAt;
            ModifyStation = modifyStation;
            ModifyAction = modifyAction;
            StartTime = startTime;
            FinishTime = finishTime;
            LunchTime = lunchTime;
            // A null rows argument becomes an empty array, so callers can enumerate Rows straight
            // after construction without a null check.
            Rows = rows ?? Array.Empty<PieceworkRow>();
        }

        /// <summary>
        /// This takes a plain int, so once TimesheetRecordId has a value nothing on this type can
        /// set it back to null.
        /// </summary>
        public void SetTimesheetRecordId(int tsrId) => TimesheetRecordId = tsrId;

        /// <summary>
        /// Stores the given sequence itself, with no copy and no null substitution. A null argument
        /// therefore makes Rows null, and a lazy query is re-run each time Rows is enumerated.
        /// LocalPieceworkRecord.SetRows copies instead.
        /// </summary>
        public void SetRows(IEnumerable<PieceworkRow> rows) => Rows = rows;
    }

    public class CustomPieceworkRecordDto
    {
        public int Id { get; private set; }
        public Guid BatchId { get; private set; }
        public int? TimesheetRecordId { get; private set; }
        public int EmployeeId { get; private set; }
        public string Description { get; private set; }
        public decimal Quantity { get; private set; }
        public int? PayslipId { get; private set; }
        public string Modifier { get; private set; }
        public DateTimeOffset? ModifiedAt { get; private set; }
        public string ModifyStation { get; private set; }
        public string ModifyAction { get; private set; }
        public DateTime? StartTime { get; private set; }
        public DateTime? FinishTime { get; private set; }
        public float? LunchTime { get; private set; }

        public IEnumerable<PieceworkRow> Rows { get; private set; }

        /// <summary>
        /// Leaves every property at its default: Id and EmployeeId are 0, BatchId is Guid.Empty,
        /// nullable values and strings are null, and Rows is null.
        /// </summary>
        public CustomPieceworkRecordDto()
        {
        }

        public CustomPieceworkRecordDto(int id, Guid batchId, int? timesheetRecordId, int employeeId, string description,
            decimal quantity, int? payslipId, string modifier = null, DateTimeOffset? modifiedAt = null, string modifyStation = null,
            string modifyAction = null, DateTime? startTime = null, DateTime? finishTime = null, float? lunchTime = null, 
            IEnumerable<PieceworkRow> rows = null)
        {
            Id = id;
            BatchId = batchId;
            TimesheetRecordId = timesheetRecordId;
            EmployeeId = employeeId;
            Description = description;
            Quantity = quantity;
            PayslipId = payslipId;
            Modifier = modifier;
            ModifiedAt = modifiedAt;
            ModifyStation = modifyStation;
            ModifyAction = modifyAction;
            StartTime = startTime;
            FinishTime = finishTime;
            LunchTime = lunchTime;
            // Same null-to-empty substitution as in the CustomPieceworkRecord constructor.
            Rows = rows ?? Array.Empty<PieceworkRow>();
        }

        public void SetTimesheetRecordId(int tsrId) => TimesheetRecordId = tsrId;

        public void SetRows(IEnumerable<PieceworkRow> rows) => Rows = rows;

        /// <summary>
        /// Copies every property into a new CustomPieceworkRecord in constructor order. A null
        /// Rows, as left by the parameterless constructor, comes out as an empty array because that
        /// constructor substitutes one. Any non-null Rows sequence is shared, not copied.
        /// </summary>
        public CustomPieceworkRecord ToReal() => new(Id, BatchId, TimesheetRecordId, EmployeeId, Description, Quantity,
            PayslipId, Modifier, ModifiedAt, ModifyStation, ModifyAction, StartTime, FinishTime, LunchTime, Rows);
    }
}
