/*
 * Builds the team pick stack and records team picks as team tags are scanned. Create wires a
 * datastore, a memory store, a web query, a TeamPickLocalQuery and a sync slave, and the local
 * query and the sync slave share the same stores. RegisterEvents needs the local query that Create
 * stores, so Create must run first. On each TeamTagScannedEvent, every tray in the event is
 * converted to a TeamPick. The results are merged into the datastore and then into the memory
 * store.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using Yummy.Types;
using Yummy.Picking;
using Yummy.Sync;
using Yummy.Serialisation;
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Logging;

namespace GalviVan.Picking
{
	public class TeamPickDataFactory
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
		/// Null until Create is called.
		/// </summary>
		private TeamPickLocalQuery localQuery;

		public TeamPickDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger,
			TimeSpan timeOffline, TimeSpan refreshPeriod, TimeSpan keepWindow, TimeSpan keepInMemoryWindow, string thingTitle = "Team pick")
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

		public (TeamPickLocalQuery, ISyncSlave) Create()
		{
			var dataStore = new TeamPickDataStore(dbPath, logger, keepWindow);
			var memoryStore = new TeamPickMemoryStore(keepInMemoryWindow);
			var webQuery = new TeamPickWebQuery(apiClient, logger);
			localQuery = new TeamPickLocalQuery(dataStore, memoryStore);

			// The sync slave shares the same datastore and memory store as the local query.
			var syncSlave = new TeamPickSyncSlave(dataStore, memoryStore, apiClient, webQuery, logger, timeOffline, refreshPeriod, keepWindow, thingTitle);
			return (localQuery, syncSlave);
		}

		public void RegisterEvents(IMessageStream messageStream)
		{
			messageStream.Subscribe<TeamTagScannedEvent>(localQuery);
		}
	}

	public class TeamPickLocalQuery : ClientPickingQuery<TeamPick, Guid>, IAsyncMessageConsumer<TeamTagScannedEvent>
	{
		public TeamPickLocalQuery(IClientPickingDatastore<TeamPick> datastore, IClientPickingMemoryStore<TeamPick, Guid> memstore) 
			: base(datastore, memstore){}

		public async Task ConsumeAsync(IEnvelope<TeamTagScannedEvent> message)
		{
			TeamTagScannedEvent ev = message.TBody;
			var teambins = ev.Trays;
			// ToPure gets the whole event, so each TeamPick can draw on event-level data as well
			// as its tray. ToArray runs the projection once, so both stores receive the same
			// instances.
			var teamPicks = teambins.Select((a) => a.ToPure(ev)).ToArray();
			// There is no count check, so an event with no trays still calls both merges, each
			// with an empty array.
			await datastore.MergeAsync(teamPicks);
			memstore.Merge(teamPicks);
		}
	}
}
