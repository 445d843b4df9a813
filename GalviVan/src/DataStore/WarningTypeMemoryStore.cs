/*
 * Warning types grouped by system code, with a null code filed under the group "NONE".
 */
namespace GalviVan.DataStore;

using Yummy.List;

public class WarningTypeMemoryStore : BasicGroupedMemStore<WarningType, int, string>
{
    public WarningTypeMemoryStore() : base(a=> a.Id, a=> a.SystemCode ?? "NONE") { }
}
