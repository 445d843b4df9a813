/*
 * Keeps packed trays keyed by PackingTrayId, timed by PackedAt and attributed by EmployeeId.
 */
using Yummy.Packing;

namespace GalviVan.DataStore
{
    public class PackedTrayMemStore : SeriousMemStore<PackedTray, Guid>
    {
        public PackedTrayMemStore(TimeSpan keepWindow)
            : base(a => a.PackingTrayId, a => a.PackedAt, keepWindow, a => a.EmployeeId)
        { }
    }
}
