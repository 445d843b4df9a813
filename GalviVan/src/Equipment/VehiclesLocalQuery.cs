/*
 * Serves vehicle lists from the local VehiclesDataStore, which is passed to the SimpleLocalQuery
 * base together with the memory store and also kept as a typed reference for GetAllAsync.
 * GetTractors and GetTrucks load everything and split it on IsDelivery: false gives tractors, true
 * gives trucks.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;

using GalviVan.DataStore;
using Yummy.Equipment;


namespace GalviVan.Equipment
{
    public class VehiclesLocalQuery : SimpleLocalQuery<Vehicle,Guid>, IVehiclesQuery
    {

        private readonly VehiclesDataStore fullDatastore;

        public VehiclesLocalQuery(VehiclesDataStore datastore, IMemoryStore<Vehicle, Guid> memstore) : base(datastore, memstore)
        {
            this.fullDatastore = datastore;
        }

        public async Task<IEnumerable<Vehicle>> GetAllAsync()
        {
            return await fullDatastore.GetAllAsync();
        }

        public async Task<IEnumerable<Vehicle>> GetTractors()
        {
            var all = await GetAllAsync();
            // ToArray makes the filter run once, here, rather than each time the caller
            // enumerates.
            return all.Where(a => a.IsDelivery == false).ToArray();
        }

        public async Task<IEnumerable<Vehicle>> GetTrucks()
        {
            var all = await GetAllAsync();
            return all.Where(a => a.IsDelivery == true).ToArray();
        }

        
    }
}
