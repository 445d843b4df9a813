/*
 * Keeps issued packing punnets in the windowed store, keyed by PackingPunnetsId, timed by IssuedAt
 * and attributed by EmployeeId.
 */
using Yummy.Packing.PunnetIssue;

namespace GalviVan.DataStore;

public class PackingPunnetMemStore : RegularMemoryStore<PackingPunnet, Guid>
{
    public PackingPunnetMemStore(TimeSpan keepWindow) : base(
        a => a.PackingPunnetsId,
        a => a.IssuedAt,
        keepWindow,
        a => a.EmployeeId)
    {
    }
}
