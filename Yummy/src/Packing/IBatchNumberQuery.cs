/*
 * Declares async requests for a new batch number and for a lookup by Guid.
 */
using System;
using System.Threading.Tasks;

namespace Yummy.Packing;

public interface IBatchNumberQuery
{
    Task<int?> RequestNumberAsync();

    Task<int?> LookupNumberAsync(Guid batchNumberGuid);
}
