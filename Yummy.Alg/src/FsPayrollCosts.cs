using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Yummy.Financial;
using Yummy.Payroll;

namespace Yummy.Alg
{
    /// <summary>
    /// A module to create and manage payroll costs.
    /// </summary>
    public static partial class FsPayrollCosts
    {
        /// <summary>
        /// Adds up each value on a specific location between two cost sets.
        /// </summary>
        /// <param name="a">First cost set.</param>
        /// <param name="b">Second cost set.</param>
        public static FSharpList<LocationCost> AddLocCosts(FSharpList<LocationCost> a, FSharpList<LocationCost> b)
        {
            // The index is not used; it only fills the shape MapIndexed2 asks for.
            Func<int, LocationCost, LocationCost, LocationCost> f = (i, x, y) => new LocationCost(x.Expense, x.LocationId, x.Cost + y.Cost);
            // MapIndexed2 pairs items by position and throws if the lists differ in length;
            // expense and location come from the first list, so both lists must list the same
            // locations in the same order.
            return ListModule.MapIndexed2(FuncConvert.FromFunc(f), a, b);
        }

        /// <summary>
        /// Spreads subTotal over the cost lines in proportion to each line's cost. A zero sum gives
        /// an empty list.
        /// </summary>
        public static FSharpList<LocationCost> SplitTotal(FSharpList<LocationCost> costs, decimal subTotal)
        {
            decimal sum = costs.Sum(x => x.Cost);
            if (sum == 0m) return FSharpList<LocationCost>.Empty;
            return ListModule.Map(FuncConvert.FromFunc((LocationCost l) => new LocationCost(l.Expense, l.LocationId, subTotal * l.Cost / sum)), costs);
        }

        /// <summary>
        /// The expense named at the location, else the list's first expense (one list holds one
        /// expense).
        /// </summary>
        internal static string findLocExpense(int locId, FSharpList<LocationCost> locCosts)
        {
            LocationCost found = locCosts.FirstOrDefault(x => x.LocationId == locId) ?? locCosts.Head;
            return found.Expense;
        }

        /// <summary>
        /// The summed cost at the location; 0 where it has none.
        /// </summary>
        internal static decimal findLocCost(int locId, FSharpList<LocationCost> locCosts)
        {
            return locCosts.Where(x => x.LocationId == locId).Sum(x => x.Cost);
        }

        /// <summary>
        /// Fills an array of location costs based on the list of locations.
        /// </summary>
        /// <param name="locCosts">Cost of each location.</param>
        /// <param name="locations">An array of predefined locations.</param>
        internal static LocationCost[] fillLocCostArray(FSharpList<LocationCost> locCosts, int[] locations)
        {
            Func<int, string> costMap = locId => findLocExpense(locId, locCosts);
            Func<int, decimal> mapCosts = locId => findLocCost(locId, locCosts);
            // The output follows the order and length of the locations array, one entry per
            // location, whatever order the input costs were in.
            return Array.ConvertAll(locations, x => new LocationCost(costMap(x), x, mapCosts(x)));
        }

        /// <summary>
        /// Spreads the total over the payroll costs in proportion to each location's cost. Locations remain the same.
        /// </summary>
        /// <param name="costs">Costs to spread the total over.</param>
        /// <param name="total">Amount to spread.</param>
        public static PayrollCost[] SpreadCost(PayrollCost[] costs, decimal total)
        {
            if (costs == null) throw new ArgumentNullException("array");
            var allCosts = costs.Sum(x => x.Total);
            // A zero sum of totals would make the division below fail, so an empty array is
            // returned instead of spreading; a null or empty input sums to zero as well.
            if (allCosts == 0m) return Array.Empty<PayrollCost>();
            // Each location gets total times its share of the summed totals, e.g. total 300 over
            // location costs 10 and 20 (sum 30) gives 100 and 200.
            return Array.ConvertAll(costs, (PayrollCost x) => new PayrollCost(x.Expense, Array.ConvertAll(x.LocationCosts, (LocationCost l) =>
                new LocationCost(l.Expense, l.LocationId, total * l.Cost / allCosts))));
        }

        /// <summary>
        /// Maps a LocationCost list to PayrollCost list.
        /// </summary>
        /// <param name="locCosts">Location cost list to map.</param>
        /// <param name="locations">List of locations to map to.</param>
        public static FSharpList<PayrollCost> MapToPayrollCosts(FSharpList<LocationCost> locCosts, int[] locations)
        {
            Func<LocationCost, string> expense = x => x.Expense;
            // GroupBy keeps groups in order of each expense's first appearance in the list.
            var grouped = ListModule.GroupBy(FuncConvert.FromFunc(expense), locCosts);
            // Every expense group is spread over the same locations array, so all resulting
            // payroll costs share one location layout.
            Func<Tuple<string, FSharpList<LocationCost>>, PayrollCost> payroll = g => new PayrollCost(g.Item1, fillLocCostArray(g.Item2, locations));
            return ListModule.Map(FuncConvert.FromFunc(payroll), grouped);
        }

        /// <summary>
        /// <para>Converts PayrollCost list to expense costs.</para>
        /// The difference between 'reduce' and 'cost' function is that the 'reduce'
        /// is much more lightweight. PayrollCost has a method to calculate a total
        /// of already existing costs, whilst 'reduce' functions sums everything up.
        /// If we know the total already we can just chuck it in.
        /// </summary>
        /// <param name="a">PayrollCost sequence to convert.</param>
        public static IEnumerable<ExpenseCost> ToExpenseCosts(IEnumerable<PayrollCost> a)
        {
            // Uses each payroll cost's Total as it stands instead of summing the location costs
            // again.
            return a.Select((PayrollCost x) => new ExpenseCost(x.Expense, x.Total));
        }

        /// <summary>
        /// Reduces location costs into one expense cost per expense.
        /// </summary>
        public static FSharpList<ExpenseCost> ReduceToExpenseCosts(FSharpList<LocationCost> locCosts)
        {
            Func<LocationCost, string> expense = (LocationCost x) => x.Expense;
            Func<Tuple<string, FSharpList<LocationCost>>, ExpenseCost> cost = g => new ExpenseCost(g.Item1, g.Item2.Sum(x => x.Cost));
            return ListModule.Map(FuncConvert.FromFunc(cost), ListModule.GroupBy(FuncConvert.FromFunc(expense), locCosts));
        }
    }
}
