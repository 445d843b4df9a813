/*
 * Adds picking lookups to a serious datastore: picking data for given location ids within a date
 * range, and the location ids a named station used in that range.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System;
using Yummy.Agronomy;
using Yummy.Types;

namespace GalviVan.DataStore;

public interface IClientPickingDatastore<T> : ISeriousDatastore<T>
{
    Task<IEnumerable<T>> GetPickingDataByLocation(DateTime startDate, DateTime endDate, IEnumerable<int> locationIds);
    Task<IEnumerable<int>> GetPickingLocationsForStation(DateTime startDate, DateTime endDate, string stationName);
}
