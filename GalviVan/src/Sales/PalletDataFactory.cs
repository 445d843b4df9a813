/*
 * Wires up the pallet data stack from settings captured at construction. Create builds a central
 * pallet web query and a cached number store over it, then a pallet data store in an org-named
 * folder beside the database file, a memory store and a web query. It joins these into a
 * PalletLocalQuery and a PalletSyncSlave and returns both. RegisterEvents then subscribes the
 * number store and the local query to pallet and sale events on the message stream.
 */
using System;
using System.IO;
using Yummy.Central;
using GalviVan.DataStore;
using GalviVan.Packing;
using Yummy.Logging;
using Yummy.Packing;
using Yummy.Sales;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Sales
{
	public class PalletDataFactory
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

		public PalletDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, TimeSpan keepWindow, TimeSpan keepInMemoryWindow, string orgCode, string thingTitle = "Pallets")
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

		PalletLocalQuery localQuery;

		public IClientCentralPalletNumberStore CentralNumberStore => centralNumberStore;

		public (PalletLocalQuery, ISyncSlave) Create(IMessageStream messageStream, Yummy.App.FarmAppSettings farmApp, Func<EventStore.IEventSyncer> eventSyncer)
		{
			cpq = new CentralPalletWebQuery(apiClient);
			
			centralNumberStore = new ClientCachedCentralPalletNumberStore(
				messageStream, 
				cpq,
				farmApp,
				eventSyncer);

			var dirInfo = new FileInfo(dbPath);
			// For a dbPath of data/app.db and an orgCode of ABC, the subfolder is the file's full
			// directory joined with ABC, that is .../data/ABC.
			var orgsubdir = Path.Combine(dirInfo.DirectoryName, orgCode);

			var palletDataStore = new PalletDataStore(dbPath, orgsubdir, logger, keepWindow);
			
			var palletMemoryStore = new PalletMemoryStore(keepInMemoryWindow);

			var palletWebQuery = new PalletWebQuery(apiClient);
			// The same cpq instance backs both the number store and the local query.
			localQuery = new PalletLocalQuery(palletDataStore, palletWebQuery, palletMemoryStore, cpq);

			var slave = new PalletSyncSlave(palletDataStore, palletMemoryStore, apiClient, palletWebQuery, logger, maxTimeOffline, refreshPeriod, keepWindow, thingTitle);
			return (localQuery, slave);
		}

		CentralPalletWebQuery cpq;

		IClientCentralPalletNumberStore centralNumberStore;

		/// <summary>
		/// Run this only after Create, which sets centralNumberStore and localQuery; called
		/// earlier, it would subscribe nulls.
		/// </summary>
		public void RegisterEvents(IMessageStream m)
		{
			// update cached store first, and any other stores if need be
			m.Subscribe<PalletPackedEvent>(centralNumberStore);
			m.Subscribe<PalletPackedEvent>(localQuery);
			m.Subscribe<PalletFixedEvent>(localQuery);
			m.Subscribe<PalletDeletedEvent>(localQuery);

			m.Subscribe<PalletAddedToSaleEvent>(localQuery);
			m.Subscribe<PalletRemovedFromSaleEvent>(localQuery);
			m.Subscribe<SaleDeletedEvent>(localQuery);
			m.Subscribe<SaleShippedEvent>(localQuery);
			m.Subscribe<SaleTraysPricedEvent>(localQuery);
		}
	}
}
