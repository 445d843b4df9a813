/*
 * In-memory form of the same picking lookups, by location ids or by station name over a date
 * range. Unlike the datastore versions, each one also takes a collection of blocks.
 */
using System;
using System.Collections.Generic;
using Yummy.Agronomy;

namespace GalviVan.DataStore;

public interface IClientPickingMemoryStore<T, PK> : ISeriousMemoryStore<T, PK> where T : class where PK : IEquatable<PK>
{
    IEnumerable<T> GetPickingDataByLocation(DateTime startDate, DateTime endDate, IEnumerable<int> locationIds, IEnumerable<Block> blocks);
    IEnumerable<int> GetPickingLocationsForStation(DateTime startDate, DateTime endDate, string stationName, IEnumerable<Block> blocks);
}
