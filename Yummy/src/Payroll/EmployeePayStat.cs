/*
 * Condenses payslip view models into per-employee or per-contractor pay summaries for reports.
 * StatsByEmployee and StatsByEmployer group payslips and hand each group to SumMany, which merges
 * the payslip items sharing an item type, activity and location into one EmployeePayItemStat each.
 * EmployeePayStat holds those items and reads most of its totals through its IPayCosts members,
 * with GetCosts supplying the items as ICost values. EmployeePayItemStat stores one merged line
 * and maps its type id and amount onto ICost.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Yummy.Employees;
using Yummy.List;
using Yummy.Types;
using Yummy.Work;

namespace Yummy.Payroll
{
	/// <summary>
	/// This class is a work in progress, I hope it will replace FarmPayItemStats in the future.
	/// Right now the reports include EmployeePayItemStat as items with grouping over that list.
	/// </summary>
	public class EmployeePayStat : BindableBase, IPayCosts
	{
		/// <summary>
		/// Each field backs a property whose setter raises OnPropertyChanged; the constructor
		/// writes the fields directly, so building an instance raises no notifications.
		/// </summary>
		private int employeeId;
		private string employeeName;
		private string contractorName;
		private string recruiterName;
		private int contractorId;
		private int? recruiterId;
		private System.DateTime payPeriodStart;
		private System.DateTime payPeriodEnd;

		public EmployeePayStat(int employeeId, string employeeName, int contractorId, string contractorName, int? recruiterId, string recruiterName, System.DateTime payPeriodStart, System.DateTime payPeriodEnd, bool isWorkingHolidayMaker, IEnumerable<EmployeePayItemStat> items)
		{
			this.employeeId = employeeId;
			this.employeeName = employeeName;
			this.contractorId = contractorId;
			this.contractorName = contractorName;
			this.recruiterId = recruiterId;
			this.recruiterName = recruiterName;
			this.payPeriodStart = payPeriodStart;
			this.payPeriodEnd = payPeriodEnd;
			IsWorkingHolidayMaker = isWorkingHolidayMaker;
			// Copying into a new collection enumerates the items once, so the lazy query built in
			// SumMany is evaluated here.
			PayItems = new ObservableCollection<EmployeePayItemStat>(items);
		}

		/// <summary>
		/// Returns the live PayItems collection, so the totals follow any later change to it.
		/// </summary>
		public IEnumerable<ICost> GetCosts()
		{
			return PayItems;
		}

		public int EmployeeId
		{
			get { return employeeId; }
			private set { employeeId = value; OnPropertyChanged("EmployeeId"); }
		}

		public string EmployeeName
		{
			get { return employeeName; }
			set { employeeName = value; OnPropertyChanged("EmployeeName"); }
		}

		public string ContractorName
		{
			get { return contractorName; }
			private set { contractorName = value; OnPropertyChanged("ContractorName"); }
		}

		public string RecruiterName
		{
			get { return recruiterName; }
			private set { recruiterName = value; OnPropertyChanged("RecruiterName"); }
		}

		public string EmployerName => EmployeeSummary.GetEmployerName(contractorName, recruiterName);

		public int ContractorId
		{
			get { return contractorId; }
			private set { contractorId = value; OnPropertyChanged("ContractorId"); }
		}

		public int? RecruiterId
		{
			get { return recruiterId; }
			private set { recruiterId = value; OnPropertyChanged("RecruiterId"); }
		}

		public System.DateTime PayPeriodStart
		{
			get { return payPeriodStart; }
			private set { payPeriodStart = value; OnPropertyChanged("PayPeriodStart"); }
		}

		public System.DateTime PayPeriodEnd
		{
			get { return payPeriodEnd; }
			private set { payPeriodEnd = value; OnPropertyChanged("PayPeriodEnd"); }
		}

		/// <summary>
		/// Nullable, though the constructor always sets a non-null value.
		/// </summary>
		public bool? IsWorkingHolidayMaker { get; private set; }

		/// <summary>
		/// The setter is public and raises no change notification; every derived total rereads this
		/// collection on each access.
		/// </summary>
		public ObservableCollection<EmployeePayItemStat> PayItems { get; set; }

		/// <summary>
		/// The cast is needed because these totals are IPayCosts members that this class does not
		/// declare itself.
		/// </summary>
		public decimal GrossPayAmount => ((IPayCosts)this).GrossPay;

		public decimal TaxAmount => ((IPayCosts)this).Tax;

		public decimal SuperPayableAmount => ((IPayCosts)this).SuperPayable;

		public decimal NetPayAmount => ((IPayCosts)this).NetPay;

		public decimal RentAmount => ((IPayCosts)this).Rent;

		public decimal ChildSupportAmount => ((IPayCosts)this).ChildSupportTotal;

		public decimal AllowancesAmount => ((IPayCosts)this).Allowances;

		public decimal DeductionsAmount => ((IPayCosts)this).Deductions;

		/// <summary>
		/// Adds the amounts of items whose type id is above 121, subtracts rent and rounds to two
		/// places; items of 40 and 10 with rent 30 give 20.00.
		/// </summary>
		public decimal NonGrossTaxSuperRent => System.Math.Round(PayItems.Where(a => a.PayslipItemTypeId > 121).Sum(b => b.Amount) - RentAmount, 2);

		/// <summary>
		/// Items above type id 121 summing to 100, with deductions 20, allowances 15, rent 30 and
		/// child support 5, give 30.00.
		/// </summary>
		public decimal OtherUntracked => System.Math.Round(PayItems.Where(a => a.PayslipItemTypeId > 121).Sum(b => b.Amount) - DeductionsAmount - AllowancesAmount - RentAmount - ChildSupportAmount, 2);

		/// <summary>
		/// Null hours are skipped, and an empty or all-null list sums to 0, not null.
		/// </summary>
		public decimal? HoursWorked => PayItems.Sum(a => a.HoursWorked);

		/// <summary>
		/// Picks the location name with the most hours; on a tie the group met first wins, and with
		/// no items the result is null.
		/// </summary>
		public string Region => PayItems.GroupBy(p => p.LocationName).OrderByDescending(g => g.Sum(a => a.HoursWorked)).Select(g => new { Region = g.Key, TotalHoursWorked = g.Sum(a => a.HoursWorked) }).FirstOrDefault()?.Region;

		/// <summary>
		/// Calls First, so an empty sequence throws; it also enumerates the payslips many times. A
		/// field that differs across payslips becomes -1 for ids, "multiple" for names and null for
		/// the recruiter id.
		/// </summary>
		public static EmployeePayStat SumMany(IEnumerable<PayslipDisplayViewModel> payslips)
		{
			int employeeId = payslips.First().EmployeeId;
			if (payslips.Select(a => a.EmployeeId).Distinct().Count() > 1) { employeeId = -1; }
			string employeeName = payslips.First().EmployeeName;
			if (payslips.Select(a => a.EmployeeName).Distinct().Count() > 1) { employeeName = "multiple"; }
			int contractorId = payslips.First().ContractorId;
			if (payslips.Select(a => a.ContractorId).Distinct().Count() > 1) { contractorId = -1; }
			string contractorName = payslips.First().ContractorName;
			if (payslips.Select(a => a.ContractorName).Distinct().Count() > 1) { contractorName = "multiple"; }
			int? recruiterId = payslips.First().RecruiterId;
			if (payslips.Select(a => a.RecruiterId).Distinct().Count() > 1) { recruiterId = null; }
			string recruiterName = payslips.First().RecruiterName;
			if (payslips.Select(a => a.RecruiterName).Distinct().Count() > 1) { recruiterName = "multiple"; }

			// The anonymous key compares ItemType, Activity and Location with their own Equals, so
			// items merge only when those objects count as equal.
			var grouping = payslips.SelectMany(a => a.PayslipItems).GroupBy(pi => new
			{
				pi.ItemType,
				pi.Activity,
				pi.Location
			});
			var groups = grouping.Select(g => new
			{
				g.Key.ItemType,
				g.Key.Activity,
				g.Key.Location,
				Items = g
			});
			// The merged period runs from the earliest start to the latest end.
			System.DateTime payPeriodStart = payslips.Min(a => a.PayPeriodStart);
			System.DateTime payPeriodEnd = payslips.Max(a => a.PayPeriodEnd);
			// Taken from the first payslip alone; differing values are not checked.
			bool isWorkingHolidayMaker = payslips.First().IsWorkingHolidayMaker;
			// Rate is total amount over total quantity and is null when the quantities sum to 0 or
			// are all null; quantities 2 and 3 with amounts 20 and 45 give quantity 5, rate 13 and
			// amount 65.
			var output = groups.Select(g => new EmployeePayItemStat(g.ItemType.Id, g.ItemType.Description,
																													 g.Activity?.Id, g.Activity?.Description, g.Activity?.DivisionCode,
																													 g.Location?.Id, g.Location?.LocationName, g.Location?.GetRegionOrState(),
																													 g.Items.Sum(a => a.Quantity ?? 0), g.Items.Sum(a => a.Quantity) == 0 ? null : (g.Items.Sum(a => a.Amount) / g.Items.Sum(a => a.Quantity)),
																													 g.Items.Sum(a => a.Amount), g.Items.Sum(a => a.HoursWorked)));
			return new EmployeePayStat(employeeId, employeeName, contractorId, contractorName, recruiterId, recruiterName, payPeriodStart, payPeriodEnd, isWorkingHolidayMaker, output);
		}

		/// <summary>
		/// Given the payslips grouped by contractor, flattens group of payslips for each employee down to a list of payslip items with quantities, rates and amounts.
		/// </summary>
		public static IEnumerable<EmployeePayStat> StatsByEmployee(IEnumerable<PayslipDisplayViewModel> payslips)
		{
			// Lazy, so each enumeration regroups and re-sums; every group keeps one employee id,
			// but names still become "multiple" if they differ.
			var results = payslips.GroupBy(p => p.EmployeeId).Select(g => new
			{
				EmployeeId = g.Key,
				Payslips = g
			}).Select(a => SumMany(a.Payslips));
			return results;
		}

		/// <summary>
		/// Old Stat functions grouped by contractor. This is because I needed to run an OLD EOFY report.
		/// Given the payslips grouped by contractor, flattens group of payslips for each contractor down to a list of payslip items with quantities, rates and amounts.
		/// </summary>
		public static IEnumerable<EmployeePayStat> StatsByEmployer(IEnumerable<PayslipDisplayViewModel> payslips)
		{
			// Lazy like StatsByEmployee; a contractor group with several employees gets employee
			// id -1 and name "multiple".
			var results = payslips.GroupBy(p => p.ContractorId).Select(g => new
			{
				ContractorId = g.Key,
				Payslips = g
			}).Select(a => SumMany(a.Payslips));
			return results;
		}
	}

	/// <summary>
	/// Every property has a private setter that only the constructor uses, so an instance keeps its
	/// values after construction.
	/// </summary>
	public class EmployeePayItemStat : ICost
	{
		public EmployeePayItemStat(int payslipItemTypeId, string payslipItemTypeName, int? activityId, string activityName, string divisionCode,
																						 int? locationId, string locationName, string region,
																						 decimal? quantity, decimal? rate, decimal amount, decimal? hoursWorked)
		{
			PayslipItemTypeId = payslipItemTypeId;
			PayslipItemTypeName = payslipItemTypeName;
			ActivityId = activityId;
			ActivityName = activityName;
			DivisionCode = divisionCode;
			LocationId = locationId;
			LocationName = locationName;
			Region = region;
			Quantity = quantity;
			Rate = rate;
			Amount = amount;
			HoursWorked = hoursWorked;
		}

		public int PayslipItemTypeId { get; private set; }
		public string PayslipItemTypeName { get; private set; }
		public int? ActivityId { get; private set; }
		public string ActivityName { get; private set; }
		public string DivisionCode { get; private set; }
		public int? LocationId { get; private set; }
		public string LocationName { get; private set; }
		public string Region { get; private set; }
		public decimal? Quantity { get; private set; }
		public decimal? Rate { get; private set; }
		public decimal Amount { get; private set; }
		public decimal? HoursWorked { get; private set; }

		/// <summary>
		/// Explicit implementations, reachable only through an ICost reference such as those
		/// GetCosts returns.
		/// </summary>
		int ICost.CostTypeId => PayslipItemTypeId;

		decimal ICost.Cost => Amount;
	}
}
