/*
 * Answers picking queries by location or station from an in-memory store when the requested range
 * lies inside its loaded window and blocks are given, and from the datastore otherwise. Both
 * methods follow the same path: await the base class's memory-store setup, test the window, then
 * pick a source.
 */
using Yummy.Agronomy;
using Yummy.App;
using GalviVan.DataStore;
using Yummy.Logging;
using Yummy.Picking;
using Yummy.Types;

namespace GalviVan.Picking
{
    public class ClientPickingQuery<T, PK> : SeriousLocalQuery<T, PK>, IClientPickingQuery<T>
         where T : class
         where PK : IEquatable<PK>
    {
        readonly IClientPickingDatastore<T> fullDatastore;
        readonly IClientPickingMemoryStore<T, PK> fullMemstore;

        public ClientPickingQuery(IClientPickingDatastore<T> datastore, IClientPickingMemoryStore<T, PK> memstore) : base(datastore, memstore)
        {
            this.fullDatastore = datastore;
            this.fullMemstore = memstore;
        }

        public async Task<IEnumerable<T>> GetPickingDataByLocation(DateTime startDate, DateTime endDate, IEnumerable<int> locationIds, IEnumerable<Block> blocks = null)
        {
            await this.initMemstore();
            // The memory store wins only when its WindowStart is strictly earlier than startDate
            // and at least one block is given; a null or empty blocks list always goes to the
            // datastore, which is not passed the blocks.
            if (this.fullMemstore.WindowStart < startDate && blocks != null && blocks.Count() > 0)
            {
                // Start is cut to midnight and end is moved to midnight of the following day, so a
                // range ending at 09:00 on some day still covers all of that day in memory.
                return fullMemstore.GetPickingDataByLocation(startDate.Date, endDate.Date.AddDays(1), locationIds, blocks);
            }
            return await this.fullDatastore.GetPickingDataByLocation(startDate, endDate, locationIds);
        }

        public async Task<IEnumerable<int>> GetPickingLocationsForStation(DateTime startDate, DateTime endDate, string stationName, IEnumerable<Block> blocks = null)
        {
            await this.initMemstore();


            if (this.fullMemstore.WindowStart < startDate && blocks != null && blocks.Count() > 0)
            {
                return fullMemstore.GetPickingLocationsForStation(startDate.Date, endDate.Date.AddDays(1), stationName, blocks);
            }
            return await this.fullDatastore.GetPickingLocationsForStation(startDate, endDate, stationName);
        }
    }
}
