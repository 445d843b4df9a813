/*
 * Keeps pack punnet allocations in the windowed store, keyed by AllocationGuid, timed by
 * AllocatedAt and attributed by EmployeeId.
 */
using Yummy.Packing;

namespace GalviVan.DataStore;

public class PackPunnetAllocationMemStore : RegularMemoryStore<PackPunnetAllocation, Guid>
{
    public PackPunnetAllocationMemStore(TimeSpan keepWindow) : base(
        a => a.AllocationGuid,
        a => a.AllocatedAt,
        keepWindow,
        a => a.EmployeeId)
    {
    }
}
