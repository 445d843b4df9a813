/*
 * Builds a weekly production and money summary for one season: kilograms picked and wasted, trays
 * sold, labour and packaging costs, and sales split into packout groups and charges. Assemble
 * checks the division and location filters, works out the week range and awaits Gather. Gather
 * loads fields, production, punnet sales, payroll and sales through the injected queries and turns
 * them into per-week pieces using the injected functions. Collate then walks the same weeks, looks
 * up each piece by week and emits one ProductionData per week. Gather and Assemble leave the
 * punnet types, packaging costs and overfill factor on the instance for Collate to read.
 */
using Yummy.Contractors;
using Yummy.Agronomy;
using Yummy.Payroll;
using Yummy.Logging;
using Yummy.Sales;
using Yummy.Central;
using Yummy.List;
using Yummy.Types;
using Yummy.Packing;

namespace Yummy.Financial;

public class ProductionWeeksAssembler {
	/// <summary>
	/// Keeps every collaborator as given: the query objects fetch raw data, and the Func arguments
	/// do the reshaping, such as days to weeks, weeks to matrices and packout splitting. That lets
	/// callers supply their own transforms without changing this class.
	/// </summary>
	public ProductionWeeksAssembler(
		IPayrollCostQuery payrollCostQuery,
		IPayrollCostQuery liveWageCostQuery,
		IPayrunQuery payrunQuery,
		IContractorQuery contractorQuery,
		IFieldQuery fq,
		IProductionQuery pq,
		ISalesReportingQuery salesReportingQuery,
		IPunnetTypeQuery punnetTypeQuery,
		ISaleQuery saleQuery,
		IOrgConfigQuery configQuery,
		ILoggerFacade logger,
		Func<IEnumerable<Field>, IEnumerable<Field>> fillMissingPlantNumbers,
		Func<IEnumerable<FieldProductionDay>, YummySeason, IEnumerable<FieldProductionWeek>> fieldProductionDaysToWeeks,
		Func<IEnumerable<FieldProductionWeek>, Field[], IEnumerable<FieldProductionWeekMatrix>> fieldProductionWeeksToMatrix,
		Func<IEnumerable<PunnetSaleDay>, IEnumerable<PunnetType>, PunnetType[]> extractUsedPunnetTypes,
		Func<IEnumerable<PunnetSaleDay>, YummySeason, IEnumerable<PunnetSaleWeek>> punnetSaleDaysToWeeks,
		Func<IEnumerable<PunnetSaleWeek>, PunnetType[], IEnumerable<PunnetSaleWeekMatrix>> punnetSaleWeeksToMatrix,
		Func<IEnumerable<Contractor>, IEnumerable<PayrollContractorWeeklyCost>, IEnumerable<PayrollCost>> payrollContractorWeeklyCostsToBusinessPayrollCosts,
		Func<IEnumerable<PayrollCost>, IEnumerable<ExpenseCost>> toExpenseCosts,
		Func<ExpenseCost[], string[], ExpenseCost[]> expandToStandardSet,
		Func<IEnumerable<Sale>, YummyWeek[], PunnetType[], IEnumerable<Tuple<YummyWeek, IEnumerable<PalletTray>, IEnumerable<PalletTray>, IEnumerable<PalletTray>>>> breakPackoutWeekly,
		Func<IEnumerable<Sale>, YummyWeek[], IEnumerable<Tuple<YummyWeek, decimal, decimal, decimal>>> calculateWeeklyCharges,
		Func<IEnumerable<PalletTray>, IEnumerable<PunnetType>, double> calculateKgs) {
		this.payrollCostQuery = payrollCostQuery;
		this.liveWageCostQuery = liveWageCostQuery;
		this.payrunQuery = payrunQuery;
		this.contractorQuery = contractorQuery;
		this.fieldQuery = fq;
		this.prodQuery = pq;
		this.salesReportingQuery = salesReportingQuery;
		this.punnetTypeQuery = punnetTypeQuery;
		this.saleQuery = saleQuery;
		this.configQuery = configQuery;
		this.logger = logger;
		this.fillMissingPlantNumbers = fillMissingPlantNumbers;
		this.fieldProductionDaysToWeeks = fieldProductionDaysToWeeks;
		this.fieldProductionWeeksToMatrix = fieldProductionWeeksToMatrix;
		this.extractUsedPunnetTypes = extractUsedPunnetTypes;
		this.punnetSaleDaysToWeeks = punnetSaleDaysToWeeks;
		this.punnetSaleWeeksToMatrix = punnetSaleWeeksToMatrix;
		this.payrollContractorWeeklyCostsToBusinessPayrollCosts = payrollContractorWeeklyCostsToBusinessPayrollCosts;
		this.toExpenseCosts = toExpenseCosts;
		this.expandToStandardSet = expandToStandardSet;
		this.breakPackoutWeekly = breakPackoutWeekly;
		this.calculateWeeklyCharges = calculateWeeklyCharges;
		this.calculateKgs = calculateKgs;
	}

	private readonly IPayrollCostQuery payrollCostQuery;
	/// <summary>
	/// A second payroll cost source, used only for weeks whose pay run is not yet treated as
	/// finalised; see the two-set branch in Gather.
	/// </summary>
	private readonly IPayrollCostQuery liveWageCostQuery;
	private readonly IPayrunQuery payrunQuery;
	private readonly IContractorQuery contractorQuery;
	private readonly IFieldQuery fieldQuery;
	private readonly IProductionQuery prodQuery;
	private readonly ISalesReportingQuery salesReportingQuery;
	private readonly IPunnetTypeQuery punnetTypeQuery;
	private readonly ISaleQuery saleQuery;
	private readonly IOrgConfigQuery configQuery;
	private readonly ILoggerFacade logger;
	private readonly Func<IEnumerable<Field>, IEnumerable<Field>> fillMissingPlantNumbers;
	private readonly Func<IEnumerable<FieldProductionDay>, YummySeason, IEnumerable<FieldProductionWeek>> fieldProductionDaysToWeeks;
	private readonly Func<IEnumerable<FieldProductionWeek>, Field[], IEnumerable<FieldProductionWeekMatrix>> fieldProductionWeeksToMatrix;
	private readonly Func<IEnumerable<PunnetSaleDay>, IEnumerable<PunnetType>, PunnetType[]> extractUsedPunnetTypes;
	private readonly Func<IEnumerable<PunnetSaleDay>, YummySeason, IEnumerable<PunnetSaleWeek>> punnetSaleDaysToWeeks;
	private readonly Func<IEnumerable<PunnetSaleWeek>, PunnetType[], IEnumerable<PunnetSaleWeekMatrix>> punnetSaleWeeksToMatrix;
	private readonly Func<IEnumerable<Contractor>, IEnumerable<PayrollContractorWeeklyCost>, IEnumerable<PayrollCost>> payrollContractorWeeklyCostsToBusinessPayrollCosts;
	private readonly Func<IEnumerable<Contractor>, IEnumerable<PayrollCosts>, IEnumerable<PayrollCost>> payrollCostsToBusinessPayrollCosts;
	private readonly Func<IEnumerable<PayrollCost>, IEnumerable<ExpenseCost>> toExpenseCosts;
	private readonly Func<ExpenseCost[], string[], ExpenseCost[]> expandToStandardSet;
	private readonly Func<IEnumerable<Sale>, YummyWeek[], PunnetType[], IEnumerable<Tuple<YummyWeek, IEnumerable<PalletTray>, IEnumerable<PalletTray>, IEnumerable<PalletTray>>>> breakPackoutWeekly;
	private readonly Func<IEnumerable<Sale>, YummyWeek[], IEnumerable<Tuple<YummyWeek, decimal, decimal, decimal>>> calculateWeeklyCharges;
	private readonly Func<IEnumerable<PalletTray>, IEnumerable<PunnetType>, double> calculateKgs;
	/// <summary>
	/// Filled by Gather from the punnet type query after the division filter; Collate reads it when
	/// converting packout trays to kilograms.
	/// </summary>
	private IEnumerable<PunnetType> allPunnetTypes;
	/// <summary>
	/// Filled by Gather and left as a deferred query, so it is re-filtered against allPunnetTypes
	/// each time it is enumerated.
	/// </summary>
	private IEnumerable<PackagingCost> allPackagingCosts;
	private IEnumerable<Contractor> allcontractors;
	/// <summary>
	/// Only a default; each Assemble call overwrites it before Gather and Collate run.
	/// </summary>
	private double overfillFactor = 1.10;

	/// <summary>
	/// Builds one ProductionData row per week from the season start to today, or to the next
	/// season's start if that comes first. Null division or location arrays throw, while empty
	/// arrays mean no filtering. The overfill factor is stored on the instance and read later by
	/// Collate, so calls on one instance should not overlap.
	/// </summary>
	public async Task<List<ProductionData>> Assemble(YummySeason season, double overfillFactor, string[] divisionCodes, int[] locationIds) {
		// validation
		if (divisionCodes == null) throw new ArgumentNullException(nameof(divisionCodes));
		if (locationIds == null) throw new ArgumentNullException(nameof(locationIds));

		// extract values from parms
		this.overfillFactor = overfillFactor;

		// determine the range of weeks to show, against the relative proximity to the end of season(ish), and the current date
		DateTime endDate = season.GetNextSeason().SeasonStartDate;
		// Takes whichever is earlier, today or the next season's start, so a past season stops at
		// the week holding the next season's first day.
		DateTime date = DateTime.Today < endDate ? DateTime.Today : endDate;
		YummyWeek startWeek = YummyWeek.FromDate(season.SeasonStartDate);
		YummyWeek endWeek = YummyWeek.FromDate(date);

		// gather the underlying data
		var assemblyParts = await Gather(season, endWeek, divisionCodes, locationIds);

		// assemble the fairly/nearly complete data
		return Collate(
			startWeek,
			endWeek,
			assemblyParts.Item1,
			assemblyParts.Item2,
			assemblyParts.Item3,
			assemblyParts.Item4,
			assemblyParts.Item5,
			divisionCodes,
			locationIds);
	}

	/// <summary>
	/// Must run before Collate, because it fills allPunnetTypes, allPackagingCosts and
	/// allcontractors, which Collate reads. Returns the field and punnet matrices, payroll
	/// reports, weekly packout and weekly charges.
	/// </summary>
	private async Task<Tuple<IEnumerable<FieldProductionWeekMatrix>, IEnumerable<PunnetSaleWeekMatrix>, List<IBusinessPayrollReport>, IEnumerable<Tuple<YummyWeek, IEnumerable<PalletTray>, IEnumerable<PalletTray>, IEnumerable<PalletTray>>>, IEnumerable<Tuple<YummyWeek, decimal, decimal, decimal>>>> Gather(
		YummySeason season,
		YummyWeek endWeek,
		string[] divs,
		int[] locIds) {
		// pull weeks/contractors/fields
		var startWeek = YummyWeek.FromDate(season.SeasonStartDate);
		// Kept on the instance and passed to the payroll report generation below.
		allcontractors = await contractorQuery.GetAllAsync();
		var dfields = await fieldQuery.GetFieldsAsync(season);
		// Plant numbers are filled in only when at least one field has a value. With a non-empty
		// location filter, fields that have no location are dropped.
		var fields = (dfields.Any(a => a.NumPlants.HasValue) ? fillMissingPlantNumbers(dfields) : dfields)
			.Where(a => locIds.Length == 0 || (a.Location.HasValue && locIds.Contains(a.Location.Value)))
			.ToList();

		// An empty division array keeps every punnet type.
		allPunnetTypes = (await punnetTypeQuery.GetAllAsync()).Where(a => divs.Length == 0 || divs.Contains(a.DivisionCode)).ToList();
		ResultMessage<IEnumerable<PackagingCost>> packCosts = await punnetTypeQuery.GetPackagingCostsAsync();
		// A failed packaging cost lookup gives an empty list, so packaging costs come out as zero
		// rather than throwing. Costs for punnet types outside the division filter are excluded.
		allPackagingCosts = (!packCosts.Success ? new List<PackagingCost>() : packCosts.Result).Where(a => allPunnetTypes.Any(p => p.PunnetTypeId == a.PunnetTypeId));

		// Both queries are started before either is awaited, so they can run at the same time.
		var prodTask = prodQuery.GetFieldProductionAsync(season);
		var punnetSaleDaysTask = salesReportingQuery.GetPunnetSalesAsync(season);

		// Production is limited to the fields that survived the location filter, matched by field
		// number.
		var fieldProductionDays = (await prodTask).Where(a => fields.Any(b => b.FieldNumber == a.FieldNumber)).ToList();
		var fieldProductionWeeks = fieldProductionDaysToWeeks(fieldProductionDays, season);
		var fieldProductionWeekMatrices = fieldProductionWeeksToMatrix(fieldProductionWeeks, fields.ToArray());
		var punnetSaleDays = (await punnetSaleDaysTask).Where(a => allPunnetTypes.Any(p => p.PunnetTypeId == a.PunnetTypeId)).ToList();
		// The punnet types that actually appear in the filtered sales become the column set for
		// the sale matrices.
		var punnetTypesUsed = extractUsedPunnetTypes(punnetSaleDays, allPunnetTypes);
		var punnetSaleWeeks = punnetSaleDaysToWeeks(punnetSaleDays, season);
		var punnetSaleWeekMatrices = punnetSaleWeeksToMatrix(punnetSaleWeeks, punnetTypesUsed);

		List<PayrollCosts> payrollCosts = new List<PayrollCosts>();
		// True when the range reaches the current week, so the latest weeks may not have a
		// finished pay run yet. Example: endWeek is week 10. If week 9's pay run is done, weeks 1
		// to 9 come from finalised costs and week 10 from live costs. If it is not done, weeks 1
		// to 8 are finalised and weeks 9 to 10 are live.
		if (DateTime.Today < endWeek.GetNextWeek().Date) {  // need to combine two sets
			var lastweek = endWeek.GetLastWeek();
			var payrunComplete = await payrunQuery.IsPayrunDoneAsync(lastweek);
			// Stepping back one more week when the pay run is not done keeps unfinished pay
			// periods out of the finalised query.
			var stableWeek = payrunComplete ? lastweek : lastweek.GetLastWeek();

			IEnumerable<PayrollCosts> finalisedPayrollCosts = await payrollCostQuery.GetPayPeriodsAsync(startWeek.StartDate, stableWeek.EndDate);
			IEnumerable<PayrollCosts> livePayrollCosts = await liveWageCostQuery.GetPayPeriodsAsync(stableWeek.GetNextWeek().StartDate, endWeek.EndDate);
			payrollCosts.AddRange(finalisedPayrollCosts);
			payrollCosts.AddRange(livePayrollCosts);
		} else {  // just gather the post-season set
			// The range ended in the past, so only finalised costs are needed.
			var otherset = await payrollCostQuery.GetPayPeriodsAsync(startWeek.StartDate, endWeek.EndDate);
			payrollCosts.AddRange(otherset);
		}

		// The reports are built from all contractors, not just filtered ones. The location and
		// division filters are applied later, to each report's cost centre allocations, in
		// Collate.
		var businessReports = await IBusinessPayrollReport.GenerateReports(allcontractors.ToArray(), payrollCosts, configQuery);
		List<IBusinessPayrollReport> payrollReports = new List<IBusinessPayrollReport>(businessReports);

		// construct each period/week
		List<YummyWeek> weeks = new List<YummyWeek>();
		// The week list includes endWeek. Charges and packout are keyed on it, so it must match
		// the weeks Collate walks.
		for (var week = YummyWeek.FromDate(startWeek.Date); week.Date <= endWeek.Date; week = week.GetNextWeek()) {
			weeks.Add(week);
		}

		// check integrity of sales/broken
		var sales = await saleQuery.GetSeasonAsync(season);
		decimal totalSales = sales.Sum(a => a.Pallets.Sum(b => b.Trays.Sum(c => c.GetLinePrice() ?? 0)));  // note: this is after add-ons but must be before retail/rebate/delivery
		decimal punnetSales = punnetSaleWeekMatrices.Sum(a => a.Sales.Sum());
		var weeklyCharges = calculateWeeklyCharges(sales, weeks.ToArray());
		var packout = breakPackoutWeekly(sales, weeks.ToArray(), allPunnetTypes.ToArray());
		decimal brokenSales = packout.Sum(a => a.Item2.Sum(b => b.GetLinePrice() ?? 0) + a.Item3.Sum(b => b.GetLinePrice() ?? 0) + a.Item4.Sum(b => b.GetLinePrice() ?? 0));
		// Only a shortfall is flagged, and the check only logs. Example: sales 100.00 against
		// punnet sales 99.98 warns, because the difference 0.02 exceeds 0.01. Punnet sales of
		// 100.05 give a negative difference and no warning.
		if (totalSales - punnetSales > 0.01M || totalSales - brokenSales > 0.01M) {
			logger.Warn("Sales totals are out of alignment: sales/punnetSales/brokenSales {0}/{1}/{2}", totalSales, punnetSales, brokenSales);
		}

		// return the assembled data pieces
		return Tuple.Create(fieldProductionWeekMatrices, punnetSaleWeekMatrices, payrollReports, packout, weeklyCharges);
	}

	private List<ProductionData> Collate(
		YummyWeek startWeek,
		YummyWeek endWeek,
		IEnumerable<FieldProductionWeekMatrix> fieldProductionWeekMatrices,
		IEnumerable<PunnetSaleWeekMatrix> punnetSaleWeekMatrices,
		IEnumerable<IBusinessPayrollReport> payrollReports,
		IEnumerable<Tuple<YummyWeek, IEnumerable<PalletTray>, IEnumerable<PalletTray>, IEnumerable<PalletTray>>> trayPackoutBreakdown,
		IEnumerable<Tuple<YummyWeek, decimal, decimal, decimal>> chargeBreakdown,
		string[] divs,
		int[] locIds) {

		// Carries the previous week's punnet matrix into EstimateSales. It is null for the first
		// week and after any week that had no matrix.
		PunnetSaleWeekMatrix lastPSWM = null;
		List<ProductionData> result = new List<ProductionData>();
		YummyWeek week = YummyWeek.FromDate(startWeek.Date);
		while (week.Date <= endWeek.Date) {
			// find week that matches, else 0
			var fpw = fieldProductionWeekMatrices.FirstOrDefault(a => a.Week == week);
			// A week with no production matrix counts as zero kilograms instead of being skipped,
			// so every week still gets a row.
			double totalPackable = fpw == null ? 0 : fpw.TotalPackable;
			double totalRubbish = fpw == null ? 0 : fpw.TotalRubbish;
			double totalKg = totalPackable + totalRubbish;

			// find punnet sales, convert to sales totals, or set to 0
			var psw = punnetSaleWeekMatrices.FirstOrDefault(a => a.Week == week);
			decimal psales = psw == null ? 0.00M : PunnetSaleWeekMatrix.EstimateSales(psw, lastPSWM).Sum();
			// Zip pairs trays sold with punnet types by position and stops at the shorter list.
			// Example: trays [3, 2] with default tray counts [10, 8] gives 30 + 16 = 46.
			int punnetTrays = psw == null ? 0 : psw.TraysSold.Zip(psw.PunnetTypes, (trays, pun) => pun.DefaultTrayCount * trays).Sum();
			int tsoldTrays = psw == null ? 0 : psw.TraysSold.Sum();

			// create payroll data {Job, Classification, Amount, Hours}
			// Good old LINQ, to pull the right costs: wages/picking, wages/packing, staff/getting
			var payrollWage = payrollReports.Where(a => a.PeriodStart >= week.StartDate && a.PeriodStart <= week.EndDate).ToList();
			// An empty location or division array means no filter on that dimension.
			var allocations = payrollWage.SelectMany(a => a.CostCentres.GetAllocations()).Where(a => locIds.Length == 0 || (locIds.Contains(a.LocationId))).Where(a => divs.Length == 0 || (divs.Contains(a.DivisionCode))).ToList();
			// Picking means the name "Picking" exactly, or a name containing any picking keyword
			// and none of the non-picking keywords, compared case-insensitively. Allocations with
			// a null activity name never count.
			var totalPickingCosts = allocations.Where(a => a.ActivityName != null && (a.ActivityName == "Picking" || (Yummy.Payroll.PayrollCostConstants.PickingActivities.Any(b => a.ActivityName.ToLower().Contains(b.ToLower())) && !Yummy.Payroll.PayrollCostConstants.NonPickingActivities.Any(b => a.ActivityName.ToLower().Contains(b.ToLower())))))
				.Sum(a => a.Subtotal);
			// Packing uses the same rule with the packing keyword lists. An allocation can
			// therefore count toward both picking and packing totals.
			var totalPackingCosts = allocations.Where(a => a.ActivityName != null && (a.ActivityName == "Packing" || (Yummy.Payroll.PayrollCostConstants.WageAreasPacking.Any(b => a.ActivityName.ToLower().Contains(b.ToLower())) && !Yummy.Payroll.PayrollCostConstants.NonPackingActivities.Any(b => a.ActivityName.ToLower().Contains(b.ToLower())))))
				.Sum(a => a.Subtotal);
			// Unfiltered by activity, so this total already includes the picking and packing
			// amounts above.
			var totalOtherCosts = allocations.Sum(a => a.Subtotal);

			// foreach punnet type, check how many trays were packed in each week, and find the packaging cost for those trays
            decimal packagingCost = psw == null ? 0.00M : psw.GetPackagingCost(allPackagingCosts, 0.1M, 1.00M);

			// split totalSales/broken sales to semi-equiv columns
			var punnetSalesBroken = chargeBreakdown.First(a => a.Item1 == week);
			decimal packSales = punnetSalesBroken.Item2;
			decimal rebates = punnetSalesBroken.Item3;
			decimal delivery = punnetSalesBroken.Item4;

            // The same week-alignment requirement applies to the packout breakdown.
            var ptback = trayPackoutBreakdown.First(a => a.Item1 == week);
			decimal packinPackSales = ptback.Item2.Sum(a => a.GetLinePrice() ?? 0);
			decimal packinHopesackSales = ptback.Item3.Sum(a => a.GetLinePrice() ?? 0);
			decimal packinHopesackTraysSales = ptback.Item4.Sum(a => a.GetLinePrice() ?? 0);
			decimal totalSales = packinPackSales + packinHopesackTraysSales + packinHopesackSales;

            // Sundry is whatever packout value the charge split does not explain. Example: total
            // 1000, pack sales 800, rebates 50, delivery 30 gives sundry 120.
            decimal sundry = totalSales - packSales - rebates - delivery;

			// plants/kgs allocated to each package
			double poundage = this.calculateKgs(ptback.Item2, allPunnetTypes) * overfillFactor;
			double hopesack = this.calculateKgs(ptback.Item3, allPunnetTypes) * overfillFactor;
			double trays = this.calculateKgs(ptback.Item4, allPunnetTypes) * overfillFactor;

			// Equals packable kilograms minus the scaled packed kilograms. Example: packable 600
			// and rubbish 50 make totalKg 650; with 550 kg packed, adjustments is 50. It goes
			// negative when the scaled packout exceeds what was packable.
			double adjustments = totalKg - totalRubbish - (poundage + hopesack + trays);

			// Arguments are positional, so their order must match the ProductionData constructor.
			// The last argument casts each report's cost centres to IPayCosts, which throws if a
			// report's cost centres do not implement it, and adds up the negated rent.
			ProductionData alfa = new ProductionData(
				week.Date,
				totalKg,
				totalRubbish,
				punnetTrays,
				tsoldTrays,
				poundage,
				hopesack,
				trays,
				adjustments,
                totalPickingCosts,
				totalPackingCosts,
				totalOtherCosts,  // actually, all costs
				packagingCost,
				packagingCost + totalOtherCosts,  // let's call it total labour cost
				totalSales,
				packinPackSales,
				packinHopesackSales,
				packinHopesackTraysSales,
				packSales,
				rebates,
				delivery,
				sundry,
				psales,
				payrollWage.Sum(a => -((IPayCosts)a.CostCentres).Rent));
			result.Add(alfa);

			// advance
			week = week.GetNextWeek();
			// Set after the week advances, so the next iteration sees this week's matrix as its
			// previous one, or null if this week had none.
			lastPSWM = psw;
		}

		return result;
	}
}
