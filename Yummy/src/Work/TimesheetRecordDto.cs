/*
 * Holds a timesheet record in a protobuf-serializable form that uses plain DateTime values and
 * nullable fields, and converts it to and from TimesheetRecord. MakeReal treats every stored time
 * as being at a fixed +10 hour offset, and it replaces a missing lunch with 0 and a missing
 * piecework flag with false. FromReal keeps only each offset's clock time. A record whose times
 * carry a different offset therefore comes back with the same clock time but a +10 offset.
 */
using System;

using ProtoBuf;

namespace Yummy.Work
{
	/// <summary>
	/// With ImplicitFields.AllPublic, protobuf-net numbers the public properties in alphabetical
	/// order of name, so adding, renaming or removing one can renumber the others and change how
	/// stored data is read.
	/// </summary>
	[ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
	public class TimesheetRecordDto
	{
		public int TimeSheetConsolidatedId { get; set; }
		public int EmployeeId { get; set; }
		public int ActivityId { get; set; }
		public DateTime? StartedAt { get; set; }
		public DateTime? FinishedAt { get; set; }
		public float? LunchTime { get; set; }
		public bool? IsPiecemeal { get; set; }
		public int? PayslipId { get; set; }
		public DateTime? EditedOn { get; set; }
		public string EditedBy { get; set; }
		public string EditReason { get; set; }
		public bool Deleted { get; set; }
		public string Station { get; set; }

		public TimesheetRecord MakeReal()
		{
			return new TimesheetRecord(
				this.TimeSheetConsolidatedId,
				this.EmployeeId,
				this.ActivityId,
				this.StartedAt is DateTime start? new DateTimeOffset(start, TimeSpan.FromHours(10)): (DateTimeOffset?)null,
				this.FinishedAt is DateTime finish? new DateTimeOffset(finish, TimeSpan.FromHours(10)): (DateTimeOffset?)null,
				this.LunchTime??0.0f,
				this.IsPiecemeal??false,
				this.PayslipId,
				this.EditedOn is DateTime edit? new DateTimeOffset(edit, TimeSpan.FromHours(10)): (DateTimeOffset?)null,
				this.EditedBy,
				this.EditReason,
				this.Deleted,
				this.Station,
				null,
				null);
		}

		public static TimesheetRecordDto FromReal(TimesheetRecord tr)
		{
			// IsPiecemeal is filled from the record's IsPiecework, and each DateTimeOffset is
			// reduced to its DateTime part.
			return new TimesheetRecordDto
			{
				TimeSheetConsolidatedId = tr.TimesheetConsolidatedId,
				EmployeeId = tr.EmployeeId,
				ActivityId = tr.ActivityId,
				StartedAt = tr.StartedAt is DateTimeOffset startedAt? startedAt.DateTime: (DateTime?)null,
				FinishedAt = tr.FinishedAt is DateTimeOffset finishedAt? finishedAt.DateTime: (DateTime?)null,
				LunchTime = tr.LunchTime,
				IsPiecemeal = tr.IsPiecework,
				PayslipId = tr.PayslipId,
				EditedOn = tr.EditedOn is DateTimeOffset editedOn? editedOn.DateTime: (DateTime?)null,
				EditedBy = tr.EditedBy,
				EditReason = tr.EditReason,
				Deleted = tr.Deleted,
				Station = tr.Station
			};
		}
	}

}
