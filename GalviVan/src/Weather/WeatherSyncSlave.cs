/*
 * Syncs weather records with change tracking, keyed in memory by an (int, DateTime) tuple; all
 * behaviour comes from the base class, and the constructor only passes its arguments on.
 */
using System;

using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Sync;
using Yummy.Weather;

namespace GalviVan.Weather
{
    public class WeatherSyncSlave : TrackableSyncSlave<WeatherRecord, (int, DateTime)>
    {
        public WeatherSyncSlave(IChangeTrackingMergeableDatastore<WeatherRecord> store, IChangeTrackingMergeableMemoryStore<WeatherRecord, (int, DateTime)> memstore, YummyWebApiClient webApiClient,
            IChangeTrackingQuery<WeatherRecord> query, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string title) :
            base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, title)
        { }
    }
}
