/*
 * Expands a short list of expense costs into one ExpenseCost per name in allExpenses, keeping that
 * order. Names absent from shortCosts get 0, and when a name appears twice the first match wins.
 */
using System;
using System.Linq;
using Yummy.Financial;

namespace Yummy.Alg
{
    public static class Finance
    {
        private static decimal findCost(ExpenseCost[] shortCosts, string expenseName)
        {
            ExpenseCost found = shortCosts.FirstOrDefault(x => string.Equals(x.Expense, expenseName));
            return found != null ? found.Cost : 0M;
        }

        public static ExpenseCost[] ExpandToStandardSet(ExpenseCost[] shortCosts, string[] allExpenses)
        {
            return allExpenses.Select(x => new ExpenseCost(x, findCost(shortCosts, x))).ToArray();
        }
    }
}
