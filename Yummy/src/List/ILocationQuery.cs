/*
 * Declares async fetches of all locations and of the ids of active locations between two dates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Yummy.List;

public interface ILocationQuery
{
    Task<IEnumerable<Location>> GetAllAsync();
    Task<IEnumerable<int>> GetActiveAsync(DateTime startDate, DateTime endDate);
}
