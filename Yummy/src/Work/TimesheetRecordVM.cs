/*
 * Wraps a TimesheetRecord for editing in a bound UI. The constructor copies the times, lunch and
 * edit reason into private fields and resolves the activity and location ids against the lookup
 * lists it is given. Edits arrive either as DateTime values or as text. Each setter parses its
 * input, rewrites the matching display text and calls raise so that every dependent property is
 * re-notified. Save and Delete turn the current state into events, apply them to the wrapped
 * record and return them, while CancelEdit reloads the fields from the record.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using Yummy.Types;
using Yummy.List;

using Yummy.Employees;
using Yummy.Contractors;

namespace Yummy.Work
{
	// This is a view model providing functionality for viewing and creating events
	public class TimesheetRecordVM: BindableBase, ITimesheetRecord
	{
		/// <summary>
		/// Lookup lists kept so that activity and location ids can be resolved again on reload and
		/// when a session link changes them.
		/// </summary>
		private IEnumerable<TimesheetActivity> allActivities ;
		private IEnumerable<List.Location> allLocations;

		private TimesheetRecord record;
		private readonly EmployeeSummary employee;
		private TimesheetActivity activity;
		private List.Location location;
		private readonly Contractor contractor;

		/// <summary>
		/// Throws if the record's activity id is not in allActivities, because loadProperties
		/// checks it.
		/// </summary>
		public TimesheetRecordVM(TimesheetRecord record, EmployeeSummary employee, Contractor contractor,
			IEnumerable<TimesheetActivity> allActivities, IEnumerable<List.Location> allLocations) 
		{
			this.record = record;
			this.employee = employee;
			this.contractor = contractor;

			this.allActivities = allActivities;
			this.allLocations = allLocations;

			this.loadProperties(record);
		}

		// public properties...

		public string StartText
		{ get => this.startText; set => this.setStartText(value); }

		public string FinishText
		{ get => this.finishText; set => this.setFinishText(value); }

		public string LunchText
		{ get => this.lunchText; set => this.setLunchText(value); }

		public string StartTimeText
		{ get => this.startTimeText; set => this.setStartTimeText(value); }

		public string FinishTimeText
		{ get => this.finishTimeText; set =>this.setFinishTimeText(value); }

		public TimesheetActivity Activity
		{
			get => this.activity;
			set
			{
				this.activity = value;
				this.OnPropertyChanged("ActivityName");
				this.OnPropertyChanged("ActivityCategory");
			}
		}

		public List.Location Location
		{ get => this.location; set { this.location = value; this.OnPropertyChanged("LocationName"); } }

		public DateTime? StartTime
		{ get => this.startTime; set => this.setStartTime(value); }

		public DateTime? FinishTime
		{ get => this.finishTime; set => this.setFinishTime(value); }

		/// <summary>
		/// Lunch is held in hours; a missing lunch reads as 0 here.
		/// </summary>
		public float LunchTime
		{ get => this.lunchTime??0; set => this.setLunchTime(value); }

		public string EditReason
		{ get => this.editReason; }

		public bool IsEditing
		{ get => this.isEditing; set { this.isEditing = value; this.OnPropertyChanged("IsEditing"); } }

		// FROM RECORD

		public int TimesheetConsolidatedId 
			=> this.record.TimesheetConsolidatedId;

		public int EmployeeId 
			=> this.record.EmployeeId;

		public string EmployeeName 
			=> this.employee.DisplayName;

		public int? PayslipId 
			=> this.record.PayslipId;


		// STATUS PROPERTIES

		public DateTime? EditedOn 
			=> this.record.EditedOn is DateTimeOffset t? t.DateTime : (DateTime?)null;

		public string EditedBy 
			=> this.record.EditedBy;

		public bool Deleted 
			=> this.record.Deleted;

		public string Station 
			=> this.record.Station;

		public bool IsPiecework 
			=> this.record.IsPiecework;


		// COMPUTED PROPERTIES

		public string ActivityName 
			=> this.activity?.Description;

		public string ActivityCategory 
			=> this.activity?.Category;

		public string LocationName 
			=> this.location?.ShortDisplayName;

		/// <summary>
		/// Relies on activity being non-null, which loadProperties and the session-link Apply both
		/// enforce by throwing.
		/// </summary>
		public bool IsHourly 
			=> !this.record.IsPiecework && !this.activity.IsClockOff;

		public string ContractorName 
			=> this.contractor.ContractorName;

		/// <summary>
		/// Taken from the employee, not from the contractor object.
		/// </summary>
		public int ContractorId 
			=> this.employee.ContractorId;

		/// <summary>
		/// Example: start 08:00 and finish 16:30 give 8.5; if either time is missing the result is
		/// 0.
		/// </summary>
		public double HoursClocked
		{ get => this.FinishTime is DateTime finishTime && this.StartTime is DateTime startTime? (finishTime-startTime).TotalHours: 0; }

		/// <summary>
		/// Subtracts lunch in hours and floors the result at 0: 8.5 clocked with 0.5 lunch gives
		/// 8.0.
		/// </summary>
		public double HoursWorked
		{ get => this.HoursClocked - this.LunchTime > 0? (this.HoursClocked - this.LunchTime) : 0; }

		/// <summary>
		/// Uses the start's date when there is one, otherwise the finish's date.
		/// </summary>
		public DateTime WorkDate 
			=> this.StartTime != null? this.StartTime.Value.Date: this.FinishTime.Value.Date;


		public string HoursWorkedText
		{
			get
			{
				if(StartTime == null || FinishTime == null) { return ""; }
				TimeSpan? hoursWorked = StartTime - FinishTime;
				return hoursWorked?.ToString(@"h\:mm");
			}
		}

		public TimesheetRecord Record => this.record;


		// PUBLIC METHODS ...

		private void loadProperties(TimesheetRecord r)
		{
			// Goes through the property setters so that the text fields are rebuilt along with the
			// values.
			this.StartTime = r.StartedAt?.DateTime;
			this.FinishTime = r.FinishedAt?.DateTime;

			this.LunchTime = r.LunchTime;
			this.editReason = r.EditReason;

			this.activity = this.allActivities.FirstOrDefault(a => a.Id == r.ActivityId);
			// An unknown activity id throws, which stops both construction and CancelEdit; an
			// unknown location just leaves location null.
			if(this.activity == null) { throw new Exception("You've got an unknown activity ID " + r.ActivityId); }

			this.location = this.allLocations.FirstOrDefault(a => a.Id == r.LocationId);

		}

		public void SetLunch(float lunchTime)
		{
			this.LunchTime = lunchTime;
		}

		/// <summary>
		/// Keeps both text forms in step with the value: a full day-first timestamp and an HH:mm
		/// time, or empty strings when the value is null.
		/// </summary>
		private void setStartTime(DateTime? time)
		{
			startTime = time;
			startText = startTime.HasValue ? startTime.Value.ToString("dd/MM/yyyy HH:mm:ss") : "";
			startTimeText = startTime.HasValue ? startTime.Value.ToString("HH:mm") : "";
			raise();
		}

		private void setStartText(string stime)
		{
			// Text that matches neither format clears the start time instead of keeping the old
			// value.
			if (DateTime.TryParseExact(stime, timeFormats, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime time))
			{
				startTime = time;
			}
			else
			{
				startTime = null;
			}
			startText = startTime?.ToString("dd/MM/yyyy HH:mm:ss");
			raise();
		}

		private void setStartTimeText(string stime)
		{
			if (parseTime(stime, out DateTime time))
			{
				startTime = time;
			}
			else
			{
				startTime = null;
			}
			startTimeText = startTime?.ToString("HH:mm");
			raise();
		}

		private bool parseTime(string timestr, out DateTime time)
		{
			// Puts the typed time on the start's date, or on the finish's date if there is no
			// start; "7:30" becomes 07:30 on that day. When neither is set, only the time text is
			// parsed, and DateTime.TryParse then uses the current date.
			DateTime? date = (startTime ?? finishTime)?.Date;
			return DateTime.TryParse($"{date:yyyy-MM-dd} {timestr}", out time);
		}

		private void setFinishTime(DateTime? time)
		{
			finishTime = time;
			finishText = finishTime.HasValue ? finishTime.Value.ToString("dd/MM/yyyy HH:mm:ss") : "";
			finishTimeText = finishTime.HasValue ? finishTime.Value.ToString("HH:mm") : "";
			raise();
		}

		private void setFinishText(string stime)
		{
			if (DateTime.TryParseExact(stime, timeFormats, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime time))
			{
				finishTime = time;
			}
			else
			{
				finishTime = null;
			}
			finishText = finishTime.HasValue ? finishTime.Value.ToString("dd/MM/yyyy HH:mm:ss") : "";
			raise();
		}

		private void setFinishTimeText(string stime)
		{
			if (parseTime(stime, out DateTime time))
			{
				finishTime = time;
			}
			else
			{
				finishTime = null;
			}
			finishTimeText = finishTime.HasValue ? finishTime.Value.ToString("HH:mm") : "";
			raise();
		}

		/// <summary>
		/// Stored in hours but shown as whole minutes: 0.75 is shown as "45".
		/// </summary>
		private void setLunchTime(float? lunch)
		{
			lunchTime = lunch;
			lunchText = lunchTime.HasValue ? (lunchTime.Value * 60).ToString("0") : "";
			raise();
		}

		private void setLunchText(string stime)
		{
			if (float.TryParse(stime, out float time))
			{
				// A typed value below 5 is taken as hours and anything else as minutes, so "0.5"
				// and "30" both store 0.5 hours; text that does not parse clears the lunch.
				if (time < 5.0) { lunchTime = time; }
				else
				{
					lunchTime = time / 60.0f;
				}
			}
			else lunchTime = null;
			lunchText = lunchTime.HasValue ? (lunchTime.Value * 60).ToString("0") : "";
			raise();
		}

		public (bool didSave, WorkRecordChangedEvent evt) Save()
		{
			// Refuses to save when both times are empty, returning false with no event and leaving
			// IsEditing unchanged.
			if (startTime == null && finishTime == null) { return (false, null); }
			this.IsEditing = false;
			// Each save gets a new Guid; a missing lunch is sent as 0 and a missing location as a
			// null id.
			WorkRecordChangedEvent evt = new WorkRecordChangedEvent(Guid.NewGuid(), record.TimesheetConsolidatedId,
				startTime, finishTime, lunchTime??0.0f, activity.Id, location?.Id);

			// The record is updated before the event is returned, so a later CancelEdit reloads
			// the saved values.
			record.Apply(evt);
			return (true, evt);
		}

		/// <summary>
		/// Discards unsaved edits by rebuilding every field from the record.
		/// </summary>
		public void CancelEdit()
		{
			this.IsEditing = false;
			this.loadProperties(record);
		}

		public void Apply(TimesheetPieceworkFlagFlippedEvent e)
		{
			this.record.Apply(e);
			this.OnPropertyChanged("IsPiecework");
		}

		public void Apply(TimeLinkedToSessionEvent e)
		{
			// The record is updated first, and then the activity and location are re-resolved from
			// the event's ids; an unknown activity id still throws after the record has changed.
			this.record.Apply(e);
			// refresh activity stuff
			this.activity = this.allActivities.FirstOrDefault(a => a.Id == e.ActivityId);
			if (this.activity == null) { throw new Exception("You've got an unknown activity ID " + e.ActivityId); }
			this.location = this.allLocations.FirstOrDefault(a => a.Id == e.LocationId);
			raise();
		}

		public WorkRecordDeletedEvent Delete()
		{
			this.IsEditing = false;
			WorkRecordDeletedEvent evt = new WorkRecordDeletedEvent(Guid.NewGuid(), record.TimesheetConsolidatedId);
			record.Apply(evt);
			this.OnPropertyChanged("Deleted");
			return evt;
		}

		/// <summary>
		/// A change to any time or to lunch can alter the hours and all the text forms, so every
		/// dependent property is notified together.
		/// </summary>
		private void raise()
		{
			this.OnPropertyChanged("StartTime");
			this.OnPropertyChanged("StartTimeText");
			this.OnPropertyChanged("StartText");
			this.OnPropertyChanged("FinishTime");
			this.OnPropertyChanged("FinishTimeText");
			this.OnPropertyChanged("FinishText");
			this.OnPropertyChanged("LunchTime");
			this.OnPropertyChanged("LunchText");
			this.OnPropertyChanged("HoursClocked");
			this.OnPropertyChanged("HoursWorked");
			this.OnPropertyChanged("HoursWorkedText");
			this.OnPropertyChanged("IsEditing");
			this.OnPropertyChanged("ActivityName");
			this.OnPropertyChanged("ActivityCategory");
			this.OnPropertyChanged("LocationName");

		}

		private DateTime? startTime;
		private DateTime? finishTime;
		// Start and finish text is shown day-first, so it is read back day-first.
		static readonly string[] timeFormats = { "d/M/yyyy H:mm:ss", "d/M/yyyy H:mm" };
		private float? lunchTime;
		private bool isEditing;

		private string startText;
		private string finishText;
		private string lunchText;
		private string editReason;
		private string startTimeText;
		private string finishTimeText;


		// STATIC METHODS

		public static IEnumerable<TimesheetRecordVM> FromRecords(IEnumerable<TimesheetRecord> records,
			IEnumerable<EmployeeSummary> employees, IEnumerable<Contractor> contractors,
			IEnumerable<TimesheetActivity> allActivities, IEnumerable<List.Location> allLocations)
		{
			// Find the employee and the contractor to go for this record
			List<TimesheetRecordVM> res = new List<TimesheetRecordVM>();

			// Each record's employee is found by EmployeeId and its contractor by that employee's
			// ContractorId; the results go into a list, so each view model is built only once.
			foreach (TimesheetRecord record in records)
			{
				{
					EmployeeSummary employee = employees.FirstOrDefault(a => a.EmployeeId == record.EmployeeId);
					Contractor contractor = contractors.FirstOrDefault(a => a.Id == employee.ContractorId);
					// The constructor throws on an unknown activity id, which ends the whole
					// build.
					TimesheetRecordVM vm = new TimesheetRecordVM(record, employee, contractor, allActivities, allLocations);
					res.Add(vm);
				}
			}

			return res;
			
		}
	}
}
