/*
 * Builds the team data stack and keeps it current from team membership events. Create wires a
 * TeamDataStore, a TeamMemoryStore, a web query, a TeamLocalQuery and a sync slave, which all
 * share the same stores. RegisterEvents needs Create to have run, because it subscribes the stored
 * local query to two event types. Teams are keyed by employee id, team date and team number. Each
 * handler writes the datastore first and the memory store second, so if an awaited write throws,
 * memory is left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Yummy;
using Yummy.Logging;
using Yummy.Picking;
using Yummy.Picking.Messages;
using Yummy.Sync;
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Types;

namespace GalviVan.Picking
{
	public class TeamDataFactory
	{
		private readonly string dbPath;
		private readonly YummyWebApiClient apiClient;
		private readonly ILoggerFacade logger;
		private readonly TimeSpan timeOffline;
		private readonly TimeSpan refreshPeriod;
		private readonly TimeSpan keepWindow;
		private readonly TimeSpan keepInMemoryWindow;
		private readonly string thingTitle;
		private TeamLocalQuery localQuery;

		public TeamDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger,
			TimeSpan timeOffline, TimeSpan refreshPeriod, TimeSpan keepWindow, TimeSpan keepInMemoryWindow, string thingTitle = "Teams")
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

		public (TeamLocalQuery, ISyncSlave) Create()
		{
			var dataStore = new TeamDataStore(dbPath, logger, keepWindow);
			var memoryStore = new TeamMemoryStore(keepInMemoryWindow);
			var webQuery = new TeamWebQuery(apiClient, logger);
			// Assigned here so that RegisterEvents can subscribe it.
			localQuery = new TeamLocalQuery(dataStore, memoryStore);

			var syncSlave = new TeamSyncSlave(dataStore, memoryStore, apiClient, webQuery, logger, timeOffline, refreshPeriod, keepWindow, thingTitle);
			return (localQuery, syncSlave);
		}

		public void RegisterEvents(IMessageStream messageStream)
		{
			messageStream.Subscribe<TeamMemberAddedEvent>(localQuery);
			messageStream.Subscribe<MemberChangedTeamsEvent>(localQuery);
		}
	}

	public class TeamLocalQuery : SeriousLocalQuery<Team, (int employeeId, DateTime teamDate, int teamNumber)>, 
		IAsyncMessageConsumer<TeamMemberAddedEvent>, IAsyncMessageConsumer<MemberChangedTeamsEvent>
	{
		/// <summary>
		/// Concrete-typed copies of the base stores, used for member-level calls such as
		/// RemoveMemberAsync and InsertTeamMember.
		/// </summary>
		private readonly TeamMemoryStore fullMemoryStore;
		private readonly TeamDataStore fullDataStore;

		public TeamLocalQuery(TeamDataStore datastore, TeamMemoryStore memstore) : base(datastore, memstore)
		{
			this.fullMemoryStore = memstore;
			this.fullDataStore = datastore;
		}

		public async Task ConsumeAsync(IEnvelope<TeamMemberAddedEvent> message)
		{
			TeamMember entry = message.TBody.TeamMember;
			// Assembles teams from a one-member list and keeps only the first team for the insert.
			var teamNotOptions = TeamMember.AssembleTeams(new List<TeamMember> { entry }).First();
			await datastore.InsertManyAsync(new[] { teamNotOptions });
			// Memory is updated per member, not per assembled team.
			fullMemoryStore.InsertTeamMember(entry);
		}

		public async Task ConsumeAsync(IEnvelope<MemberChangedTeamsEvent> message)
		{
			TeamMember oldMember = message.TBody.OldTeamMember;
			TeamMember newMember = message.TBody.NewTeamMember;
			// The old membership is removed before the new one is inserted, in the datastore and
			// again in memory. This order repeats for both stores.
			await fullDataStore.RemoveMemberAsync(oldMember);
			// Unlike the added-member handler, this inserts every team that AssembleTeams returns.
			await fullDataStore.InsertManyAsync(TeamMember.AssembleTeams(new[] { newMember }));
			fullMemoryStore.RemoveTeamMember(oldMember);
			fullMemoryStore.InsertTeamMember(newMember);
		}
	}
}
