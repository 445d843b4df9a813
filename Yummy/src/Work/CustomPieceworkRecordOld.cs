/*
 * Holds one employee's piecework entry within a batch, with the same quantity, time and audit
 * fields as CustomPieceworkRecord but without Rows. PieceworkBatchOld uses it as its record type.
 */
using System;

namespace Yummy.Work
{
    public class CustomPieceworkRecordOld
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

        /// <summary>
        /// All audit values and times default to null, so a record can be built from just its ids,
        /// description, quantity and payslip id.
        /// </summary>
        public CustomPieceworkRecordOld(int id, Guid batchId, int? timesheetRecordId, int employeeId, string description,
            decimal quantity, int? payslipId, string modifier = null, DateTimeOffset? modifiedAt = null, string modifyStation = null,
            string modifyAction = null, DateTime? startTime = null, DateTime? finishTime = null, float? lunchTime = null)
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
        }

        /// <summary>
        /// This is the only mutator. TimesheetRecordId can gain or change a value here, but it
        /// cannot be set back to null.
        /// </summary>
        public void SetTimesheetRecordId(int tsrId) => TimesheetRecordId = tsrId;
    }
}
