/*
 * Async picking lookups over a date range, by station name or by location ids, where the blocks
 * argument is optional and defaults to null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Agronomy;
using Yummy.Types;

namespace GalviVan.Picking;
public interface IClientPickingQuery<T> 
{
    Task<IEnumerable<int>> GetPickingLocationsForStation(DateTime startDate, DateTime finishDate, string stationName, IEnumerable<Block> blocks = null);
    Task<IEnumerable<T>> GetPickingDataByLocation(DateTime startDate, DateTime finishDate, IEnumerable<int> locationIds, IEnumerable<Block> blocks = null);
}
