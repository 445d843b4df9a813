/*
 * Syncs pallets by reusing RegularSyncSlave with Pallet keyed by Guid. All behaviour comes from
 * the base class.
 */
using Yummy.App;
using GalviVan.DataStore;
using GalviVan.Sales;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Packing;
using Yummy.Sales;
using Yummy.Sync;

namespace GalviVan.Packing
{
    public class PalletSyncSlave : RegularSyncSlave<Pallet, Guid>
    {
        /// <summary>
        /// Every argument is passed unchanged to the base constructor, including the offline limit,
        /// refresh period, keep window and title.
        /// </summary>
        public PalletSyncSlave(
            IRegularDatastore<Pallet, Guid> store,
            IRegularMemoryStore<Pallet, Guid> memstore,
            YummyWebApiClient webApiClient,
            IRegularQuery<Pallet, Guid> query,
            ILoggerFacade logger,
            TimeSpan maxTimeOffline,
            TimeSpan refreshPeriod,
            TimeSpan keepWindow,
            string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, keepWindow, title)
        {
        }
    }
}
