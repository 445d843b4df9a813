/*
 * Rolls performance sessions up into statistics per division and activity: worker counts, hours,
 * pay cost and per-unit quantity totals. FromSessions groups sessions by division code, division
 * name and activity name, then regroups each group's units into UnitTotal rows. Pay variant ids 0,
 * 1 and 2 fill Kgs, OuterCount and InnerCount. The computed properties derive averages and cost
 * per unit from these totals.
 */
namespace Yummy.Performance;

public record DivisionWorkStats(
	string DivisionCode,
	string DivisionName,
	string ActivityName,
	int TotalWorkerCount,
	int SessionCount,
	decimal AverageSessionWorkerCount,
	decimal SumOfAllWorkerHours,
	decimal SumOfShiftHours,
	decimal TotalCost,
	UnitTotal[] UnitTotals)
{
	/// <summary>
	/// SumOfShiftHours adds each session's average worker hours, so sessions averaging 6 and 8
	/// hours give 7.
	/// </summary>
	public decimal AverageShiftLength => SumOfShiftHours / SessionCount;

	/// <summary>
	/// Yields null rather than dividing when payable quantities total zero; a cost of 300 over 150
	/// units gives 2.
	/// </summary>
	public decimal? UnitCost => UnitTotals.Sum(u => u.PayableQty) == 0m ? null : TotalCost / UnitTotals.Sum(u => u.PayableQty);

	/// <summary>
	/// True only when every unit total shares one payable variant name; an empty array gives false.
	/// </summary>
	public bool UnitCostMakesSense => UnitTotals.Select(u => u.PayableVariantName).Distinct().Count() == 1;

	public static IEnumerable<DivisionWorkStats> FromSessions(IEnumerable<PerfSession> sessions)
	{
		return sessions
			.GroupBy(s => new { s.DivisionCode, s.DivisionName, s.ActivityName })
			.Select(g => new DivisionWorkStats(
				g.Key.DivisionCode,
				g.Key.DivisionName,
				g.Key.ActivityName,
				g.SelectMany(a => a.PerfWorkers).Select(a => a.Perf.EmployeeId).Distinct().Count(),
				g.Count(),
				(decimal)g.Average(a => a.PerfWorkers.Count()),
				(decimal)g.Sum(s => s.PerfWorkers.Sum(w => w.Perf.HoursWorked)),
				(decimal)g.Sum(s => s.PerfWorkers.Average(w => w.Perf.HoursWorked)),
				g.Sum(s => s.PerfWorkers.Sum(w => w.Pay)),
				g.SelectMany(s => s.Session.GetUnits())
					.GroupBy(a => new { UnitName = a.UnitName, UnitDetail = a.UnitName, a.PayableVariantName })
					.Select(ug => new UnitTotal(
						ug.Key.UnitName,
						ug.Key.UnitDetail,
						ug.Key.PayableVariantName,
						ug.Sum(x => x.PayableQty),
						ug.Sum(x => x.PayVariants.FirstOrDefault(v => v.PayById == 0)?.Quantity ?? 0m),
						ug.Sum(x => x.PayVariants.FirstOrDefault(v => v.PayById == 1)?.Quantity ?? 0m),
						ug.Select(x => x.PayVariants.FirstOrDefault(v => v.PayById == 1)?.Name).FirstOrDefault() ?? "tray",
						ug.Sum(x => x.PayVariants.FirstOrDefault(v => v.PayById == 2)?.Quantity ?? 0m),
						ug.Select(x => x.PayVariants.FirstOrDefault(v => v.PayById == 2)?.Name).FirstOrDefault() ?? "punnet"))
					.ToArray()));
	}
}

public record UnitTotal(
	string UnitName,
	string UnitDetail,
	string PayableVariantName,
	decimal PayableQty,
	decimal Kgs,
	decimal OuterCount,
	string OuterName,
	decimal InnerCount,
	string InnerName)
{
	/// <summary>
	/// A detail equal to the name, or empty, shows the name alone; "Apple" with "Gala" shows "Apple
	/// Gala".
	/// </summary>
	public string UnitDisplayName => UnitDetail switch
	{
		var d when d == UnitName => UnitName,
		var d when !string.IsNullOrEmpty(d) => UnitName + " " + UnitDetail,
		_ => UnitName
	};

	public bool HasInner => InnerCount != 0m;
}
