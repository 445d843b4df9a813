/*
 * Defines costs typed by id, pay costs that add optional location and activity ids, and a source
 * that yields them.
 */
using System.Collections.Generic;

namespace Yummy.Payroll
{
    public interface ICost
    {
        int CostTypeId { get; }
        decimal Cost { get; }
    }
    public interface IPayCost : ICost
    {
        int? LocationId { get; }
        int? ActivityId { get; }
    }
    public interface IPayrollCostSource : IPayCosts
    {
        IEnumerable<IPayCost> GetPayCosts();
    }
}
