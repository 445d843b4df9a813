using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Yummy.Payroll;

/// <summary>
/// A null contractorId means no contractor filter.
/// </summary>
public interface IPayItemQuery
{
    Task<IEnumerable<PayItem>> GetPayItemsAsync(DateTime startDate, DateTime endDate, int? contractorId = null);

    /// <summary>
    /// Flats usually lack base and gross pay allocations; GetCostsAsync returns all costs.
    /// </summary>
    Task<IEnumerable<PayItemFlat>> GetPayItemFlatsAsync(DateTime startDate, DateTime endDate, int? contractorId = null);

    /// <summary>
    /// Get ALL costs - PayItemFlats don't usually have base and gross pay allocated to them
    /// </summary>
    /// <param name="startDate"></param>
    /// <param name="endDate"></param>
    /// <param name="contractorId"></param>
    /// <returns></returns>
    Task<IEnumerable<PayItemFlat>> GetCostsAsync(DateTime startDate, DateTime endDate, int? contractorId = null);

}
