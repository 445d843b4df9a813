/*
 * Builds the pick tray stack and keeps the in-memory tray cache current as picks are recorded.
 * Create wires a datastore, a memory store, a web query, a local query and a sync slave, and the
 * local query and the sync slave share the same two stores. RegisterEvents subscribes the local
 * query that Create stored, so Create must run first. On each PickRecordAddedEvent, the local
 * query lets the datastore consume the event. It then reads the trays back and merges the ones
 * that belong to the event into memory.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using Yummy.Serialisation;
using Yummy.Types;
using Yummy.Picking;
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Sync;
using Yummy.Logging;


namespace GalviVan.Picking
{
	public class PickTrayDataFactory
	{
		private readonly string dbPath;
		private readonly YummyWebApiClient apiClient;
		private readonly ILoggerFacade logger;
		private readonly TimeSpan timeOffline;
		private readonly TimeSpan refreshPeriod;
		private readonly TimeSpan keepWindow;
		private readonly TimeSpan keepInMemoryWindow;
		private readonly string thingTitle;
		/// <summary>
		/// Stays null until Create runs.
		/// </summary>
		private PickTrayLocalQuery localQuery;

		public PickTrayDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger,
			TimeSpan timeOffline, TimeSpan refreshPeriod, TimeSpan keepWindow, TimeSpan keepInMemoryWindow, string thingTitle = "Pick tray")
		{
			this.dbPath = dbPath;
			this.apiClient = apiClient;
			this.logger = logger;
			this.timeOffline = timeOffline;
			this.refreshPeriod = refreshPeriod;
			this.keepWindow = keepWindow;
			this.keepInMemoryWindow = keepInMemoryWindow;
			this.thingTitle = thingTitle;
		}

		public (PickTrayLocalQuery, ISyncSlave) Create()
		{
			var dataStore = new PickTrayDatastore(dbPath, logger, keepWindow);
			var memoryStore = new PickTrayMemoryStore(keepInMemoryWindow);
			var webQuery = new PickTrayWebQuery(apiClient, logger);
			localQuery = new PickTrayLocalQuery(dataStore, memoryStore);

			// The sync slave gets the same store instances as localQuery, so both see the same
			// data.
			var syncSlave = new PickTraySyncSlave(dataStore, memoryStore, apiClient, webQuery, logger, timeOffline, refreshPeriod, keepWindow, thingTitle);
			return (localQuery, syncSlave);
		}

		public void RegisterEvents(IMessageStream messageStream)
		{
			messageStream.Subscribe<PickRecordAddedEvent>(localQuery);
		}
	}

	public class PickTrayLocalQuery : SeriousLocalQuery<PickTray, Guid>, IAsyncMessageConsumer<PickRecordAddedEvent>
	{
		public PickTrayLocalQuery(ISeriousDatastore<PickTray> datastore, ISeriousMemoryStore<PickTray, Guid> memstore) : base(datastore, memstore){}

		public async Task ConsumeAsync(IEnvelope<PickRecordAddedEvent> message)
		{
			PickRecordAddedEvent ev = message.TBody;
			// Keeps containers with a tray whose number differs from the container's UnitId. For
			// example, UnitId 7 with trays [7] is skipped, while trays [7, 12] is kept.
			var trayIds = ev.Containers.Where((ScannedPickRecord a) => a.Trays.Any() && a.Trays.Any((b) => b.trayNumber != a.UnitId));
			if(trayIds.Any())
			{
				// The datastore writes the event itself, so the rows are read back afterwards, not
				// built here.
				await (datastore as IAsyncMessageConsumer<PickRecordAddedEvent>).ConsumeAsync(message);
				// The read window starts one second before PickedAt.
				var persistedTrays = await datastore.GetSinceAsync(message.TBody.PickedAt.AddSeconds(-1));
				// Narrows the read-back to trays whose PickRecordGuid matches a container in this
				// event, so trays from other picks in the window stay out of memory.
				var persistedWithContainers = persistedTrays.Where((PickTray a) => ev.Containers.Any((ScannedPickRecord b) => b.PickRecordGuid == a.PickRecordGuid)).ToList();
				if(persistedWithContainers.Count > 0)
					memstore.Merge(persistedWithContainers);
			}
		}
	}
}
