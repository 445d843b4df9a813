/*
 * Declares an async query of contractor costs per location between a start and an end date.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Yummy.Financial;
public interface ILocationContractorCostQuery
{ 
    Task<IEnumerable<LocationContractorCost>> GetCostAsync(DateTime startDate, DateTime endDate);
}
