/*
 * Defines an expense name and cost pair, and an async query that returns ExpenseCost items between
 * two dates.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Yummy.Financial;

public interface IExpenseCost
{
    string Expense { get; }
    decimal Cost { get; }
}
public interface IExpenseCostQuery
{
    Task<IEnumerable<ExpenseCost>> GetCostAsync(DateTime startDate, DateTime endDate);
}
