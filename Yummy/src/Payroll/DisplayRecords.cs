/*
 * Turns payroll totals into display records and adapts item totals to cost interfaces. Entitlement
 * displays pair each total with its description and split the matching accrual rows into positive
 * accruals and negative takings. Item total displays add a description looked up by item type id.
 * Item totals and period totals implement ICost and IPayCosts explicitly, so those members are
 * reachable only through the interfaces.
 */
using System.Reactive;
using System.Runtime.Intrinsics.Arm;

namespace Yummy.Payroll
{
    public record PayeeEntitlementDisplay(int EmployeeId, int ContractorId, int EntitlementTypeId, string Description,
        decimal Balance, decimal Accrued, decimal Taken)
    {
        /// <summary>
        /// Builds one display per entry in totals; Balance is that total's own Quantity and is not
        /// recomputed from the accrual rows.
        /// </summary>
        public static IEnumerable<PayeeEntitlementDisplay> From(IEnumerable<PayeeAccrual> accruals,
            IEnumerable<PayeeAccrual> totals)
        {
            var reply = new List<PayeeEntitlementDisplay>();

            foreach (var total in totals)
            {
                // Description stays null when no entitlement type has a matching Id.
                var description = EntitlementType.GetEntitlements()
                    .FirstOrDefault(a => a.Id == total.EntitlementTypeId)?.Description;

                var accrued = accruals.Where(a =>
                        a.EntitlementTypeId == total.EntitlementTypeId && a.EmployeeId == total.EmployeeId &&
                        a.ContractorId == total.ContractorId && a.Quantity > 0)
                    .Sum(a => a.Quantity);

                // Taken keeps its sign, so it is zero or negative, and zero-quantity rows count in
                // neither sum. For example, matching rows of 8, -3 and 0 give Accrued 8 and Taken
                // -3.
                var taken = accruals.Where(a =>
                        a.EntitlementTypeId == total.EntitlementTypeId && a.EmployeeId == total.EmployeeId &&
                        a.ContractorId == total.ContractorId && a.Quantity < 0)
                    .Sum(a => a.Quantity);

                reply.Add(new PayeeEntitlementDisplay(total.EmployeeId, total.ContractorId, total.EntitlementTypeId,
                    description, total.Quantity, accrued, taken));
            }

            // Null descriptions sort first under the default string ordering.
            return reply.OrderBy(a => a.Description);
        }
    }


    public record PayeeItemTotal(int PayslipItemTypeId, decimal? Quantity, decimal Amount, decimal? HoursWorked) : ICost
    {
        int ICost.CostTypeId => PayslipItemTypeId;

        decimal ICost.Cost => Amount;
    }

    public record PayeeItemTotalRecord(int PayslipId, int EmployeeId, int ContractorId, int PayslipItemTypeId,
        decimal? Quantity, decimal Amount, decimal? HoursWorked);

    public record PayeeItemTotalDisplay(int PayslipItemTypeId, string Description, decimal? Quantity, decimal Amount,
        decimal? HoursWorked)
    {
        public static PayeeItemTotalDisplay From(PayeeItemTotal t, IEnumerable<PayslipItemType> payslipItemTypes)
        {
            var description = payslipItemTypes.FirstOrDefault(a => a.Id == t.PayslipItemTypeId)?.Description;
            return new PayeeItemTotalDisplay(t.PayslipItemTypeId, description, t.Quantity, t.Amount, t.HoursWorked);
        }
    }

    public record PayeePeriodTotals(int EmployeeId, int ContractorId, IEnumerable<PayeeItemTotal> Items) : IPayCosts
    {
        IEnumerable<ICost> IPayCosts.GetCosts()
        {
            // Every element is a PayeeItemTotal, which implements ICost, so the cast succeeds for
            // each item.
            return Items.Cast<ICost>();
        }
    }
}
