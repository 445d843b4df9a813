/*
 * Builds the sale data stack on the same pattern as the pallet factory. Create places a sale data
 * store in an org-named folder beside dbPath, then combines it with a memory store, a web query
 * and the supplied pallet and customer queries into a SaleLocalQuery. It returns that query
 * together with a SaleSyncSlave. RegisterEvents then subscribes the query to sale, pallet, charge
 * and payment events.
 */
using System;
using System.IO;
using GalviVan.DataStore;
using GalviVan.Packing;
using Yummy.Logging;
using Yummy.List;
using Yummy.Packing;
using Yummy.Sales;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Sales
{
	public class SaleDataFactory
	{
		private string dbPath;
		private YummyWebApiClient apiClient;
		private ILoggerFacade logger;
		private TimeSpan maxTimeOffline;
		private TimeSpan refreshPeriod;
		private TimeSpan keepWindow;
		private TimeSpan keepInMemoryWindow;
		private string thingTitle;
		private string orgCode;

		public SaleDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, TimeSpan keepWindow, TimeSpan keepInMemoryWindow, string orgCode, string thingTitle = "Sales")
		{
			this.dbPath = dbPath;
			this.apiClient = apiClient;
			this.logger = logger;
			this.maxTimeOffline = maxTimeOffline;
			this.refreshPeriod = refreshPeriod;
			this.keepWindow = keepWindow;
			this.keepInMemoryWindow = keepInMemoryWindow;
			this.thingTitle = thingTitle;
			this.orgCode = orgCode;
		}

		SaleLocalQuery localQuery;

		/// <summary>
		/// Needs a PalletLocalQuery, such as the one PalletDataFactory.Create returns, so the
		/// pallet stack is built first.
		/// </summary>
		public (SaleLocalQuery, ISyncSlave) Create(PalletLocalQuery palletQuery, ICustomerQuery customerQuery)
		{
			var dirInfo = new FileInfo(dbPath);
			var orgsubdir = Path.Combine(dirInfo.DirectoryName, orgCode);

			var dataStore = new SaleDataStore(dbPath, orgsubdir, logger, keepWindow);

			var memStore = new SaleMemoryStore(keepInMemoryWindow);

			var webQuery = new SaleWebQuery(apiClient);
			localQuery = new SaleLocalQuery(dataStore, webQuery, memStore, palletQuery, customerQuery);

			// The slave and the query share one data store instance and one memory store instance.
			var slave = new SaleSyncSlave(dataStore, memStore, apiClient, webQuery, logger, maxTimeOffline, refreshPeriod, keepWindow, thingTitle);
			return (localQuery, slave);
		}

		/// <summary>
		/// Subscribes the query set by the most recent Create call; before any Create, localQuery
		/// is still null.
		/// </summary>
		public void RegisterEvents(IMessageStream m)
		{
			var sl = localQuery;

			m.Subscribe<SaleOpenedEvent>(sl);
			m.Subscribe<SaleDeletedEvent>(sl);
			m.Subscribe<SaleInfoChangedEvent>(sl);
			m.Subscribe<SaleCommentChangedEvent>(sl);
			m.Subscribe<SaleShippedEvent>(sl);
			m.Subscribe<SalePostedEvent>(sl);
			m.Subscribe<PalletAddedToSaleEvent>(sl);
			m.Subscribe<PalletFixedEvent>(sl);
			m.Subscribe<PalletRemovedFromSaleEvent>(sl);
			m.Subscribe<SaleTraysPricedEvent>(sl);
			m.Subscribe<SaleChargeAddedEvent>(sl);
			m.Subscribe<SaleChargeDeletedEvent>(sl);
			m.Subscribe<SalePaymentAddedEvent>(sl);
			m.Subscribe<SalePaymentDeletedEvent>(sl);
		}
	}
}
