/*
 * Builds per-picker performance records from weigh-ins, timesheet times and warnings. FromDetail
 * takes each employee's own rows and passes them to getPickerPerfs, which makes one
 * PerfPickerUnits per division code and location pair. getDivLocPickingTimes assigns timesheet
 * times to each pair; when none match, it falls back to location-less times or to a time spanning
 * that pair's weigh-ins. calculateHoursClocked then turns those times into hours. Each record sums
 * its units' weights and counts, and it needs SetTimes before StartTime or FinishTime can return a
 * value.
 */
using Yummy.Picking;
using Yummy.Work;
using Yummy.Agronomy;
using Yummy.Employees;

namespace Yummy.Performance;

public class PerfPickerUnits : ITimesheetRecord
{
	/// <summary>
	/// pickUnits holds one tuple per unit name, and every total and ratio below is computed from it
	/// on each read.
	/// </summary>
	public PerfPickerUnits(DateTime workDate, int employeeId, (string unitName, decimal pickedWeight, decimal rubbishWeight, float outerCount, float innerCount)[] pickUnits, double hoursClocked, float lunchTime, int numWarnings, int contractorId, string contractorName, string employeeName)
	{
		WorkDate = workDate;
		EmployeeId = employeeId;
		PickUnits = pickUnits;
		HoursClocked = hoursClocked;
		LunchTime = lunchTime;
		NumWarnings = numWarnings;
		ContractorId = contractorId;
		ContractorName = contractorName;
		EmployeeName = employeeName;
	}

	public DateTime WorkDate { get; private set; }
	public int EmployeeId { get; private set; }
	public double HoursClocked { get; private set; }
	public float LunchTime { get; private set; }
	public int NumWarnings { get; private set; }
	public int ContractorId { get; private set; }
	public string ContractorName { get; private set; }
	public string EmployeeName { get; private set; }
	public (string unitName, decimal pickedWeight, decimal rubbishWeight, float outerCount, float innerCount)[] PickUnits { get; private set; }

	/// <summary>
	/// Each total sums across all units, so an empty PickUnits gives 0.
	/// </summary>
	public decimal PickedWeight => PickUnits.Sum(a => a.pickedWeight);
	public decimal RubbishWeight => PickUnits.Sum(a => a.rubbishWeight);
	public float OuterCount => PickUnits.Sum(a => a.outerCount);
	public float InnerCount => PickUnits.Sum(a => a.innerCount);
	/// <summary>
	/// For example, 200 kg picked and 10 kg rubbish gives 0.05; when nothing was picked the ratio
	/// is 0 instead of dividing by zero.
	/// </summary>
	public decimal RubbishRatio => PickedWeight != 0 ? RubbishWeight / PickedWeight : 0;

	// kgs per tray is based on the unit with the highest tray count
	public decimal KgsPerTray
	{
		get
		{
			if (PickUnits.Length == 0)
			{
				return 0;
			}
			// OrderByDescending is stable, so on a tie the earlier unit wins. For example, units
			// of 120 kg over 40 trays and 30 kg over 15 trays pick the first, giving 3 kg per
			// tray.
			var u = PickUnits.OrderByDescending(a => a.outerCount).FirstOrDefault();
			return u.outerCount != 0 ? u.pickedWeight / (decimal)u.outerCount : 0;
		}
	}

	public double HoursPicking
	{
		get
		{
			// For example, 8.5 hours clocked less 0.5 lunch gives 8; a lunch longer than the
			// clocked time is clamped to 0.
			double result = HoursClocked - LunchTime;
			return result < 0 ? 0 : result;
		}
	}

	public DateTime StartTime
	{
		get
		{
			// Entries with a positive duration are preferred; only when none exist is the earliest
			// start of all entries used. With no times set, Min on the empty array throws
			// InvalidOperationException.
			if (times.Any(a => a.GetTimeSpan().TotalMinutes > 0))
			{
				return times.Where(a => a.GetTimeSpan().TotalMinutes > 0).Min(a => a.StartedAt);
			}
			return times.Min(a => a.StartedAt);
		}
	}

	public DateTime FinishTime
	{
		get
		{
			// Mirrors StartTime, using the latest finish.
			if (times.Any(a => a.GetTimeSpan().TotalMinutes > 0))
			{
				return times.Where(a => a.GetTimeSpan().TotalMinutes > 0).Max(a => a.FinishedAt);
			}
			return times.Max(a => a.FinishedAt);
		}
	}

	public void SetLunch(float lunchTime)
	{
		LunchTime = lunchTime;
	}

	public void SetTimes(IEnumerable<PickerTime> times)
	{
		// ToArray takes a snapshot, so later changes to the caller's sequence do not reach this
		// record.
		this.times = times.ToArray();
	}

	public PickerTime[] GetTimes() => this.times;

	public bool DoTimesOverlap() => hasOverlap(times);

	/// <summary>
	/// Starts empty so that GetTimes and DoTimesOverlap work before SetTimes is called.
	/// </summary>
	PickerTime[] times = new PickerTime[0];

	/// <summary>
	/// Employees with no weigh-ins add nothing. The contractor and recruiter names are null when no
	/// contractor id matches, and the results of all employees are flattened into one list.
	/// </summary>
	public static IEnumerable<(string clientCode, int locationId, PerfPickerUnits PerfPickerUnits)> FromDetail(
		IEnumerable<PickingWeighInStats> weighIns,
		IEnumerable<PickerTime> pickerTimes,
		IEnumerable<Warning> warnings,
		IEnumerable<Field> fields,
		IEnumerable<Yummy.List.Cultivar> cultivars,
		IEnumerable<EmployeeSummary> employees,
		IEnumerable<Yummy.Contractors.Contractor> contractors
	)
	{
		var performances = new List<(string clientCode, int locationId, PerfPickerUnits PerfPickerUnits)>();

		foreach (var employee in employees)
		{
			var contractorName = contractors.FirstOrDefault(a => a.Id == employee.ContractorId)?.ContractorName;

			var recruiterName = contractors.FirstOrDefault(a => a.Id == employee.RecruiterId)?.ContractorName;

			try
			{
				var prfs = getPickerPerfs
				(
					weighIns.Where(a => a.EmployeeId == employee.EmployeeId),
					pickerTimes.Where(a => a.EmployeeId == employee.EmployeeId),
					warnings.Where(a => a.IssuedFor == employee.EmployeeId),
					fields, cultivars,
					employee,
					EmployeeSummary.GetEmployerName(contractorName, recruiterName));

				performances.AddRange(prfs);
			}
			catch (Exception exc)
			{
				// Logs and rethrows the error, so a failure for one employee stops the whole run.
				Console.WriteLine(exc.ToString());
				throw;
			}
		}

		return performances;
	}

	private static (string clientCode, int locationId, PerfPickerUnits ppu)[] getPickerPerfs(IEnumerable<PickingWeighInStats> weighIns, IEnumerable<PickerTime> pickerTimes, IEnumerable<Warning> warnings, IEnumerable<Field> fields, IEnumerable<Yummy.List.Cultivar> cultivars, EmployeeSummary employee, string employerName)
	{
		if (weighIns.Count() == 0)
		{
			// return an empty array
			return [];
		}
		// The work date is the date part of the first weigh-in.
		var employeeId = weighIns.First().EmployeeId;
		var workDate = weighIns.First().WeighedAt.Date;
		if (weighIns.Any(a => a.EmployeeId != employeeId))
		{
			throw new Exception("only want weigh ins for a single picker");
		}
		if (pickerTimes.Any(a => a.EmployeeId != employeeId))
		{
			throw new Exception("only want times for a single picker");
		}

		// The dictionary keys come only from weigh-in groups, so there is one record per division
		// and location that has weigh-ins.
		Dictionary<(string CODE, int loc), List<PickerTime>> divLocTimes = getDivLocPickingTimes(weighIns, pickerTimes);
		// Every record for this employee carries the full warning count.
		int numWarnings = warnings.Count();

		List<(string clientCode, int locationId, PerfPickerUnits ppu)> unitPerfs = new List<(string clientCode, int locationId, PerfPickerUnits ppu)>();

		foreach (var pair in divLocTimes)
		{
			var weighInGroup = weighIns.Where(w => w.DivisionCode == pair.Key.CODE && w.LocationId == pair.Key.loc);

			// The group is never empty, because its key came from these same weigh-ins.
			var clientCode = weighInGroup.First().DivisionCode;
			var locationId = weighInGroup.First().LocationId;
			var puGroups = weighInGroup.GroupBy(w => w.UnitName).Select(g => new { UnitName = g.Key, WeighIns = g.Select(a => a) }).ToArray();
			// For each unit, this gives total net weight, net weight of rubbish weigh-ins, summed
			// full trays as the outer count, and summed inner count.
			var pus = puGroups.Select(a => ((a.UnitName, a.WeighIns.Sum(b => b.NetWeight), a.WeighIns.Where(d => d.IsRubbish).Sum(b => b.NetWeight), a.WeighIns.Sum(b => b.FullTrayCount), a.WeighIns.Sum(b => b.InnerCount)))).ToArray();

			var hoursClocked = calculateHoursClocked(pair.Value);
			var lunchTime = pair.Value.Sum(a => a.LunchTime);
			var rs = new PerfPickerUnits(workDate, employeeId, pus, hoursClocked, (float)lunchTime, numWarnings, employee.ContractorId, employerName, employee.DisplayName);
			// This attaches the group's own times, which StartTime, FinishTime and DoTimesOverlap
			// read.
			rs.SetTimes(pair.Value);

			unitPerfs.Add((clientCode, locationId, rs));
		}

		return unitPerfs.ToArray();
	}

	private static double calculateHoursClocked(IEnumerable<PickerTime> times)
	{
		if (hasOverlap(times))
		{
			// When times overlap, the span avoids counting the same hours twice: 8-12 and 11-15
			// give 7 hours, not 8.
			return (times.Max(a => a.FinishedAt) - times.Min(a => a.StartedAt)).TotalHours;
		}
		else
		{
			// When there is no overlap, durations are summed, skipping zero or reversed entries:
			// 8-12 and 13-17 give 8 hours.
			return times.Where(a => a.StartedAt < a.FinishedAt).Sum(a => (a.FinishedAt - a.StartedAt).TotalHours);
		}
	}

	private static bool hasOverlap(IEnumerable<PickerTime> times)
	{
		if (times.Count() < 2)
		{
			return false;
		}
		// After sorting by start, only neighbours are compared. An entry that finishes exactly
		// when the next one starts does not count as an overlap.
		var timesArray = times.OrderBy(t => t.StartedAt).ToArray();
		for (int i = 0; i < timesArray.Length - 1; i++)
		{
			if (timesArray[i].FinishedAt > timesArray[i+1].StartedAt)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The weigh-in groups are ordered by each group's first weigh-in in input order.
	/// </summary>
	private static Dictionary<(string CODE, int loc), List<PickerTime>> getDivLocPickingTimes(IEnumerable<PickingWeighInStats> weighIns, IEnumerable<PickerTime> pickerTimes)
	{
		// pickerTimes: 9am to 12 noon with a div only
		// pickerTimes: 12 noon to 1pm
		// pickerTimes: 1pm to 5pm with no div

		// weighIns:	10am to 11am rub 1
		// weighIns:	11am to 12 noon rub 1
		// weighIns:	12 noon to 4pm rub2
		// weighIns:	1pm to 5pm rub2

		var groupedWeighIns = weighIns
			.GroupBy(a => new { a.DivisionCode, a.LocationId })
			.OrderBy(a => a.First().WeighedAt) // should be in order
			.ToList();

		var results = new Dictionary<(string CODE, int loc), List<PickerTime>>();
		// This is a working pool sorted by start time. A time is removed once used only if it has
		// a TimesheetConsolidatedId, so times without one can be assigned to several groups.
		var ungroupedTimes = new List<PickerTime>(pickerTimes.OrderBy(a => a.StartedAt));
		var currentdivloc = ("", 0);

		for (int i = 0; i < groupedWeighIns.Count; i++)
		{
			var restOfGroups = groupedWeighIns.GetRange(i, groupedWeighIns.Count - i);

			currentdivloc = (groupedWeighIns[i].Key.DivisionCode, groupedWeighIns[i].Key.LocationId);
			// This is true when a later group has the same division at a different location; the
			// current group itself never matches because its location is equal.
			var restHasMoreDiv = restOfGroups.Any(a => a.Key.DivisionCode == currentdivloc.Item1 && a.Key.LocationId != currentdivloc.Item2);

			// The keys are unique, because they come from grouping on the same division and
			// location.
			results.Add(currentdivloc, new List<PickerTime>());
			var pt = ungroupedTimes.Where(a => a.DivisionCode == currentdivloc.Item1 && a.LocationId == currentdivloc.Item2).ToList();

			if (pt.Count <= 0)
			{
				// if we haven't got a time for this div but the employee had it on the same day
				// use one with an id that suggest it covers weigh ins with divs
				if (ungroupedTimes.Any(a => a.DivisionCode == currentdivloc.Item1 && !a.LocationId.HasValue))
				{
					// If more locations of this division follow, only the first location-less time
					// is taken, which leaves the rest for them. Otherwise every remaining time for
					// the division is taken, whatever its location.
					if (restHasMoreDiv)
					{
						var allNonLocatedTimes = ungroupedTimes.FirstOrDefault(a => a.DivisionCode == currentdivloc.Item1 && !a.LocationId.HasValue);
						pt.Add(allNonLocatedTimes);
					}
					else
					{
						var allNonLocatedTimes = ungroupedTimes.Where(a => a.DivisionCode == currentdivloc.Item1).ToArray();
						pt.AddRange(allNonLocatedTimes);
					}
				}
				else
				{
					var weighInWeighInStats = groupedWeighIns[i];

					var employeeid = weighInWeighInStats.First().EmployeeId;
					var startTime = weighInWeighInStats.Min(a => a.WeighedAt);
					var endTime = weighInWeighInStats.Max(a => a.WeighedAt);

					// With no time for the division at all, a time is made that runs from the
					// group's first weigh-in to its last.
					var simpleTime = new PickerTime(employeeid, startTime, endTime, 0, null, currentdivloc.Item1, currentdivloc.Item2);
					pt.Add(simpleTime);
				}
			}

			results[currentdivloc].AddRange(pt);

			// remove used rows....
			foreach (var r in pt.Where(a => a.TimesheetConsolidatedId.HasValue))
			{
				ungroupedTimes.Remove(r);
			}
		}

		return results;
	}
}
