/*
 * Declares an async fetch of stations along with their sync status.
 */
using System.Collections.Generic;

namespace Yummy.Equipment
{
    using System.Threading.Tasks;

    public interface IStationQuery
    {

        Task<IEnumerable<StationSyncStatus>> GetStationsAsync();

    }
}
