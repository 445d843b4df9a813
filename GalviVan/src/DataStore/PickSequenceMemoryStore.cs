/*
 * Keeps pick sequences in the windowed store, keyed by PickSequenceGuid, timed by PickedAt and
 * attributed by EmployeeId.
 */
using Yummy.Picking;

namespace GalviVan.DataStore
{
    public class PickSequenceMemoryStore : RegularMemoryStore<PickSequence, Guid>
    {
        public PickSequenceMemoryStore(TimeSpan keepWindow) : base(
            a => a.PickSequenceGuid,
            a => a.PickedAt,
            keepWindow,
            a => a.EmployeeId)
        {
        }
    }
}
