/*
 * Reads vehicles from the web API at "equipment/vehicles". GetAllAsync returns the plain list, and
 * PullAllAsync returns it wrapped in a ResultMessage for sync use. Splitting into tractors and
 * trucks is not offered here: both methods throw NotSupportedException.
 */
using System;
using System.Threading.Tasks;

using System.Collections.Generic;
using Yummy.Equipment;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Equipment
{
    public class VehiclesWebQuery : IBasicSyncQuery<Vehicle>, IVehiclesQuery
    {
        const string path = "equipment";
        readonly YummyWebApiClient webapi;

        public VehiclesWebQuery(YummyWebApiClient api)
        {
            this.webapi = api;
        }

        public async Task<IEnumerable<Vehicle>> GetAllAsync()
        {
            // The list is deserialised as List<Vehicle> and returned through the IEnumerable
            // interface; 30 is passed as the call's last argument.
            return await webapi.GetAsync<List<Vehicle>>(path+"/vehicles", 30);
        }

        public Task<IEnumerable<Vehicle>> GetTractors()
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<Vehicle>> GetTrucks()
        {
            throw new NotSupportedException();
        }

        public Task<ResultMessage<IEnumerable<Vehicle>>> PullAllAsync()
        {
            return webapi.GetResultMessageAsync<IEnumerable<Vehicle>>(path+"/vehicles", 30);
        }

        
    }
}
