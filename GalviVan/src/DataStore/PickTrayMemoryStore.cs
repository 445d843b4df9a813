/*
 * Keeps pick trays in the windowed store, keyed by their PickRecordGuid, timed by PickedAt and
 * attributed by EmployeeId.
 */
using System;
using Yummy.Picking;

namespace GalviVan.DataStore
{
    public class PickTrayMemoryStore : RegularMemoryStore<PickTray, Guid>
    {
        public PickTrayMemoryStore(TimeSpan keepWindow) : base(
            a => a.PickRecordGuid,
            a => a.PickedAt, 
            keepWindow,
            a => a.EmployeeId)
        {
        }
    }
}
