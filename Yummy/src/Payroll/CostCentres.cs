/*
 * Turns per-cost-centre payroll costs into business cost allocations by spreading on-cost totals
 * over each cost in proportion to its share. The record exposes one cost list through two
 * interfaces, IPayCosts and IPayrollCostSource. GetAllocations reads the totals for super
 * guarantee, commission, workcover, payroll tax and GST from its own IPayrollCostSource view. It
 * keeps costs whose type ids fall in the gross and allowance ranges and sums the bases once. It
 * then maps each kept cost to one allocation row holding gross, on-costs, subtotal and total.
 */
using System.Collections.Generic;
using System.Text;
using Yummy.Financial;

namespace Yummy.Payroll
{
    public record CostCentres(IEnumerable<CostCentreCost> Costs) : IPayrollCostSource, IPayCosts
    {
        /// <summary>
        /// The record's ToString uses this override, so only Costs appears in the printed form,
        /// rendered by the sequence's own ToString rather than element by element.
        /// </summary>
        protected virtual bool PrintMembers(StringBuilder builder)
        {
            builder.Append($"{nameof(Costs)} = {Costs}");
            return true;
        }
        /// <summary>
        /// Cast is lazy and wraps the same sequence; an element that does not implement IPayCost
        /// throws only when enumerated.
        /// </summary>
        public IEnumerable<IPayCost> GetPayCosts() => Costs.Cast<IPayCost>();
        /// <summary>
        /// Explicit interface implementation, reachable only through an IPayCosts reference; it
        /// exposes the same costs as ICost.
        /// </summary>
        IEnumerable<ICost> IPayCosts.GetCosts() => Costs.Cast<ICost>();
        /// <summary>
        /// The rows come from a deferred Select, so each enumeration of the result recomputes them
        /// from the list and totals captured when this method ran.
        /// </summary>
        public IEnumerable<BusinessCostAllocation> GetAllocations()
        {
            // The cast cannot fail because the record implements IPayrollCostSource; the on-cost
            // totals are read through this view.
            var s = (IPayrollCostSource)this;
            // Keeps gross types up to MaxGross plus allowance types from AllowanceFirst to
            // AllowanceDeductableNonOTEMax; ToList materialises the result so the sum and the
            // later Select walk one fixed list.
            var filtered = Costs.Where(a => a.CostTypeId <= (int)PayslipItemTypes.MaxGross || (a.CostTypeId >= (int)PayslipItemTypes.AllowanceFirst && a.CostTypeId <= (int)PayslipItemTypes.AllowanceDeductableNonOTEMax)).ToList();
            // The super base is summed over all costs, not just the filtered ones, taking every
            // type id below NonSuperPayment.
            var superableTotal = Costs.Where(a => a.CostTypeId < (int)PayslipItemTypes.NonSuperPayment).Sum(a => a.Cost);
            // grossPay is the divisor for every proportional share; when it is zero the method
            // returns an empty sequence instead of dividing.
            decimal grossPay = filtered.Sum(a => a.Cost);

            // Allocate based on the above totals
            return grossPay == 0 ? [] :
                    filtered.Select(c =>
                    {
                        // For gross types, each on-cost is the cost's share of its base times the
                        // total; e.g. costs 600 and 400 with grossPay 1000 and a Workcover total
                        // of 50 receive 30 and 20.
                        if (c.CostTypeId <= (int)PayslipItemTypes.MaxGross)
                        {
                            // Super is shared by the superable base instead of grossPay, and is
                            // zero for types at or above NonSuperPayment or when that base is
                            // zero.
                            var super = c.CostTypeId < (int)PayslipItemTypes.NonSuperPayment && superableTotal != 0 ? c.Cost / superableTotal * s.SuperGuarantee : 0;
                            var commission = c.Cost / grossPay * s.Commission;
                            var workcover = c.Cost / grossPay * s.Workcover;
                            var payrollTax = c.Cost / grossPay * s.PayrollTax;
                            var gst = c.Cost / grossPay * s.GST;

                            // Subtotal and Cost hold the same value, and Total adds GST on top; a
                            // null LocationId is recorded as -1.
                            return new BusinessCostAllocation(
                                            c.DivisionCode,
                                            c.DivisionName,
                                            c.DivisionCostCentreCode,
                                            c.State,
                                            c.Region,
                                            c.LocationId ?? -1,
                                            c.LocationName,
                                            c.LocationCostCentreCode,
                                            c.OrgCode,
                                            c.Category,
                                            c.GlCode,
                                            c.ActivityName,
                                            c.CostTypeId,
                                            c.CostTypeName,
                                            GrossCost: c.Cost,
                                            HoursWorked: c.HoursWorked,
                                            Super: super,
                                            Commission: commission,
                                            Workcover: workcover,
                                            PayrollTax: payrollTax,
                                            Subtotal: c.Cost + super + commission + workcover + payrollTax,
                                            Cost: c.Cost + super + commission + workcover + payrollTax,
                                            GstAmount: gst,
                                            Total: c.Cost + super + commission + workcover + payrollTax + gst
                                            );
                        }
                        else if (c.CostTypeId <= 121)
                        {
                            // Kept type ids above MaxGross and up to 121 land here; workcover,
                            // payroll tax and GST are still shared by the grossPay proportion.
                            var super = c.CostTypeId < (int)PayslipItemTypes.NonSuperPayment ? c.Cost / superableTotal * s.SuperGuarantee : 0;
                            var commission = c.Cost / grossPay * s.Commission;
                            var workcover = c.Cost / grossPay * s.Workcover;
                            var payrollTax = c.Cost / grossPay * s.PayrollTax;
                            var gst = c.Cost / grossPay * s.GST;

                            return new BusinessCostAllocation(
                                            c.DivisionCode,
                                            c.DivisionName,
                                            c.DivisionCostCentreCode,
                                            c.State,
                                            c.Region,
                                            c.LocationId ?? -1,
                                            c.LocationName,
                                            c.LocationCostCentreCode,
                                            c.OrgCode,
                                            c.Category,
                                            c.GlCode,
                                            c.ActivityName,
                                            c.CostTypeId,
                                            c.CostTypeName,
                                            GrossCost: c.Cost,
                                            HoursWorked: c.HoursWorked,
                                            Super: -c.Cost,
                                            Commission: 0,
                                            Workcover: workcover,
                                            PayrollTax: payrollTax,
                                            Subtotal: c.Cost + super + commission + workcover + payrollTax,
                                            Cost: c.Cost + super + commission + workcover + payrollTax,
                                            GstAmount: gst,
                                            Total: c.Cost + super + commission + workcover + payrollTax + gst
                                            );
                        }
                        else
                        {
                            // Remaining kept types above 121; the Super column is reported as zero
                            // here.
                            var super = c.CostTypeId < (int)PayslipItemTypes.NonSuperPayment ? c.Cost / superableTotal * s.SuperGuarantee : 0;
                            var commission = c.Cost / grossPay * s.Commission;
                            var workcover = c.Cost / grossPay * s.Workcover;
                            var payrollTax = c.Cost / grossPay * s.PayrollTax;
                            var gst = c.Cost / grossPay * s.GST;

                            return new BusinessCostAllocation(
                                            c.DivisionCode,
                                            c.DivisionName,
                                            c.DivisionCostCentreCode,
                                            c.State,
                                            c.Region,
                                            c.LocationId ?? -1,
                                            c.LocationName,
                                            c.LocationCostCentreCode,
                                            c.OrgCode,
                                            c.Category,
                                            c.GlCode,
                                            c.ActivityName,
                                            c.CostTypeId,
                                            c.CostTypeName,
                                            GrossCost: c.Cost,
                                            HoursWorked: c.HoursWorked,
                                            Super: 0,
                                            Commission: commission,
                                            Workcover: workcover,
                                            PayrollTax: payrollTax,
                                            Subtotal: c.Cost + super + commission + workcover + payrollTax,
                                            Cost: c.Cost + super + commission + workcover + payrollTax,
                                            GstAmount: gst,
                                            Total: c.Cost + super + commission + workcover + payrollTax + gst
                                            );
                        }
                    });
        }
    }
}
