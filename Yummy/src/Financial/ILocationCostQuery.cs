/*
 * Declares an async query of costs per location between a start and an end date.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Yummy.Financial;

public interface ILocationCostQuery
{ 
    Task<IEnumerable<LocationCost>> GetCostAsync(DateTime startDate, DateTime endDate);
}
