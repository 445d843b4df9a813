/*
 * Keeps pack waste records keyed by PackWasteGuid, timed by WeighedAt and attributed by
 * EmployeeId.
 */
using Yummy.Packing.Waste;

namespace GalviVan.DataStore;

public class PackWasteMemoryStore : SeriousMemStore<PackWaste, Guid>
{
    public PackWasteMemoryStore(TimeSpan keepWindow)
        : base(a => a.PackWasteGuid, a => a.WeighedAt, keepWindow, a => a.EmployeeId)
    { }
}
