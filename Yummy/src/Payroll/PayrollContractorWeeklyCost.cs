/*
 * Holds one contractor's payroll costs for one week, split by expense label and location. Each
 * getter sums the Cost of the entries whose label matches, giving 0 when nothing matches. Id joins
 * year, week and contractor, and From builds an instance from a PayrollCosts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Financial;
using Yummy.Types;

namespace Yummy.Payroll;


public class PayrollContractorWeeklyCost
{
    public PayrollContractorWeeklyCost()
    {

    }

    public PayrollContractorWeeklyCost(int contractorId, YummyWeek week, decimal gstRate, IEnumerable<LocationCost> costs)
    {
        Id = GenerateId(week, contractorId);
        ContractorId = contractorId;
        Week = week;
        GSTRate = gstRate;
        Costs = costs;
    }
    public string Id { get; set; } = null!;
    public int ContractorId { get; set; }
    public YummyWeek Week { get; set; } = null!;
    public decimal GSTRate { get; set; }
    public IEnumerable<LocationCost> Costs { get; set; } = null!;
    public decimal GetGross()
    {
        // Gross is every cost whose label is not in NonGrossCosts, so deductions and Owner Wage
        // are left out. A label such as Picking counts.
        return Costs.Where(a => !PayrollCostConstants.NonGrossCosts.Contains(a.Expense)).Sum(a => a.Cost);
    }
    public decimal GetOwnerGross()
    {
        // The literal matches PayrollCostConstants.OwnerWage; both are exact, case-sensitive
        // matches.
        return Costs.Where(a => a.Expense == "Owner Wage").Sum(a => a.Cost);
    }
    public decimal GetSuper()
    {
        return Costs.Where(a => PayrollCostConstants.Super == a.Expense).Sum(a => a.Cost);
    }
    public decimal GetOwnerSuper()
    {
        return Costs.Where(a => PayrollCostConstants.OwnerSuper == a.Expense).Sum(a => a.Cost);
    }
    public decimal GetRent()
    {
        return Costs.Where(a => PayrollCostConstants.Rent == a.Expense).Sum(a => a.Cost);
    }
    public decimal GetChildSupport()
    {
        return Costs.Where(a => PayrollCostConstants.ChildSupport == a.Expense).Sum(a => a.Cost);
    }
    public decimal GetMisc()
    {
        return Costs.Where(a => PayrollCostConstants.Misc == a.Expense).Sum(a => a.Cost);
    }

    public static string GenerateId(YummyWeek week, int contractorId)
    {
        // Numbers are not padded, so week 5 under contractor 12 gives an Id ending "-5-12".
        return $"{week.Year}-{week.Week}-{contractorId}";
    }

    public static PayrollContractorWeeklyCost From(PayrollCosts payrollCosts)
    {
        // The rate is only a flag: any nonzero GST amount, even a negative one, gives 0.1, and
        // exactly zero gives 0.
        decimal gst = ((IPayCosts)payrollCosts).GST == 0 ? 0m : 0.1m;
        return new PayrollContractorWeeklyCost(payrollCosts.EntityId, YummyWeek.FromDate(payrollCosts.FirstDay), gst
            , payrollCosts.Costs.Select(a => new LocationCost(a.Label, a.LocationId, a.Cost)));
    }
}
