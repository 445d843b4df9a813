/*
 * Lookup memory store of vehicles keyed by their Guid Id.
 */
namespace GalviVan.DataStore;

using Yummy.Equipment;
using Yummy.Performance;
using Yummy.Types;

public class VehiclesMemoryStore : BasicLookupMemStore<Vehicle, Guid>
{
    public VehiclesMemoryStore() : base(a => a.Id) { }
}
