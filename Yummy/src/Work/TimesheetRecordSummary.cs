/*
 * Builds a read-only summary of a shift from raw clock records, joining employee, activity and
 * location by id against the lists passed in. Three factories cover a clock-on alone, a matched
 * clock-on and clock-off pair, and a clock-off alone. Each lookup uses FirstOrDefault, so an
 * unmatched id leaves that property null instead of throwing. BelongsToDate is the calendar date
 * of the clock-on timestamp, or of the clock-off timestamp when there is no clock-on.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Yummy.Employees;
using Yummy.Contractors;
using List=Yummy.List;

namespace Yummy.Work
{
	public class TimesheetRecordSummary
	{
		public TimesheetRecordSummary()
		{

		}

		/// <summary>
		/// Sets only the seven given values, so IsPiecemeal stays false and BelongsToDate stays at
		/// default(DateTime).
		/// </summary>
		public TimesheetRecordSummary(EmployeeSummary employee, DateTime? clockOn, DateTime? clockOff,
			TimesheetActivity activity, double? lunchTime, string stationName,
			List.Location location)
		{
			this.Employee = employee;
			this.ClockOn = clockOn;
			this.ClockOff = clockOff;
			this.Activity = activity;
			this.LunchTime = lunchTime;
			this.StationName = stationName;
			this.Location = location;
		}

		public EmployeeSummary Employee { get; private set; }
		public DateTime? ClockOn { get; private set;}
		public TimesheetActivity Activity { get; private set;}
		public double? LunchTime { get; private set;}
		public DateTime? ClockOff { get; private set;}
		public string StationName { get; private set;}
		public bool IsPiecemeal { get; private set; }
		public DateTime BelongsToDate { get; private set; }
		public List.Location Location { get; private set; }

		/// <summary>
		/// Only a clock-on is known, so lunch and clock-off are both left null.
		/// </summary>
		public static TimesheetRecordSummary FromClockOn(RawTimesheetRecord clockOn, IEnumerable<EmployeeSummary> employees,
			IEnumerable<TimesheetActivity> activities, IEnumerable<List.Location> locations)
		{
			return new TimesheetRecordSummary
			{
				Employee = employees.FirstOrDefault(a => a.EmployeeId == clockOn.EmployeeId),
				Activity = activities.FirstOrDefault(a => a.Id == clockOn.ActivityId),
				ClockOn = clockOn.Timestamp,
				LunchTime = null,
				ClockOff = null,
				StationName = clockOn.StationName,
				BelongsToDate = clockOn.Timestamp.Date,
				IsPiecemeal = clockOn.IsPiecemeal,
				Location = locations.FirstOrDefault(a => a.Id == clockOn.LocationId)
			};
		}

		public static TimesheetRecordSummary FromClockOnOff(RawTimesheetRecord clockOn, RawTimesheetRecord clockOff,
			IEnumerable<EmployeeSummary> employees, IEnumerable<TimesheetActivity> activities,
			IEnumerable<List.Location> locations)
		{
			// A lunch value of 5 or less is read as hours and turned into minutes, and a larger
			// value is kept as minutes: 0.5 gives 30, 45 stays 45, and a null lunch stays null.
			double? rawTime = 0;
			if(clockOff.LunchTime is double time)
			{
				rawTime = time <= 5? time * 60.0: clockOff.LunchTime;
			}
			else rawTime = clockOff.LunchTime;

			// Everything except the clock-off timestamp and the lunch comes from the clock-on
			// record.
			return new TimesheetRecordSummary
			{
				Activity = activities.FirstOrDefault(a => a.Id == clockOn.ActivityId),
				Employee = employees.FirstOrDefault(a => a.EmployeeId == clockOn.EmployeeId),
				ClockOn = clockOn.Timestamp,
				LunchTime = rawTime,
				ClockOff = clockOff.Timestamp,
				StationName = clockOn.StationName,
				BelongsToDate = clockOn.Timestamp.Date,
				IsPiecemeal = clockOn.IsPiecemeal,
				Location = locations.FirstOrDefault(a => a.Id == clockOn.LocationId)
			};
		}

		/// <summary>
		/// With no clock-on, the activity, station, location and date come from the clock-off
		/// record and piecework is taken as false; lunch is scaled the same way as in
		/// FromClockOnOff.
		/// </summary>
		public static TimesheetRecordSummary FromClockOff(RawTimesheetRecord clockOff, IEnumerable<EmployeeSummary> employees,
			IEnumerable<TimesheetActivity> activities, IEnumerable<List.Location> locations)
		{
			double? rawTime = 0;
			if(clockOff.LunchTime is double time)
			{
				rawTime = time <= 5? time * 60.0: clockOff.LunchTime;
			}
			else rawTime = clockOff.LunchTime;

			return new TimesheetRecordSummary
			{
				Activity = activities.FirstOrDefault(a => a.Id == clockOff.ActivityId),
				Employee = employees.FirstOrDefault(a => a.EmployeeId == clockOff.EmployeeId),
				ClockOn = null,
				LunchTime = rawTime,
				ClockOff = clockOff.Timestamp,
				StationName = clockOff.StationName,
				BelongsToDate = clockOff.Timestamp.Date,
				IsPiecemeal = false,
				Location = locations.FirstOrDefault(a => a.Id == clockOff.LocationId)
			};
		} 
	}
}
