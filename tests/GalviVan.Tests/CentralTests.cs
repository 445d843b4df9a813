/*
 * Runs the client's message path against a central server started in-process with port 0, reached
 * only through server.ApiRoot. InitializeAsync logs in, migrates a fresh farm.db, and builds the
 * event store and syncer before registering the mediator consumers, which the tests' SendAsync
 * calls rely on. Commands are expected to reach the server and come back through a sync pull,
 * operations to stay on the client, and events to be uploaded by the syncer unless they are
 * local-only. DisposeAsync stops the syncer before the server goes, then frees the database file
 * so the folder can be deleted.
 */
using CentralServer;
using GalviVan.App;
using GalviVan.Central;
using GalviVan.DataStore;
using GalviVan.EventStore;
using GalviVan.Lists;
using GalviVan.Packing;
using GalviVan.Sync;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Yummy.App;
using Yummy.Central;
using Yummy.List;
using Yummy.Logging;
using Yummy.Packing;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Tests;

/// <summary>
/// The client's commands, events and sync against the stand-in central server on 127.0.0.1,
/// joined the way FarmAppService joins them.
/// </summary>
public class CentralTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder, database and
    /// event files.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("central").FullName;
    private readonly ILoggerFacade logger = new EmptyLogger();
    /// <summary>
    /// The "HF" given here is also used to build the farm API address in InitializeAsync.
    /// </summary>
    private readonly Mediator mediator = new("HF", "manager", "station-1");
    private CentralServerHost server;
    private YummyWebApiClient api;
    private SqliteEventStore eventStore;
    private EventSyncer eventSyncer;

    private string dbPath => Path.Combine(folder, "farm.db");

    public async Task InitializeAsync()
    {
        server = await CentralServerHost.StartAsync(0);
        var tokens = new UserTokenService(new MemoryAppConfig(new Dictionary<string, string>(), logger), new Uri(Connections.GetApiToken(server.ApiRoot)), logger);
        tokens.SetCredentials("manager", "stand-in-password", false);
        // Asserting the token request here makes a failed login fail setup at once, rather than
        // surfacing in each test's first call.
        Assert.True((await tokens.RequestTokenAsync()).Success);
        api = new YummyWebApiClient(new Uri(Connections.GetApiFarm(server.ApiRoot, "HF")), logger, mediator, tokens);

        // farm.db is migrated before any data factory opens it, so the queries find their tables.
        using (var db = new ClientDataStoreContext(dbPath))
            await db.Database.MigrateAsync();
        eventStore = new SqliteEventStore(folder, logger);
        eventSyncer = new EventSyncer(new EventWebClient(api), eventStore, mediator, logger, Environment.ProcessId);
        // The tests' SendAsync calls rely on the consumers registered here, which are given the
        // server's organisation and a command client over the same API.
        MessageConfig.RegisterMainStreamConsumers(mediator, eventStore, eventSyncer, server.State.Organisation, new CommandWebClient(api), logger);
    }

    public async Task DisposeAsync()
    {
        // The syncer is stopped first so it no longer calls the server once the server is
        // disposed.
        eventSyncer.Stop();
        await server.DisposeAsync();
        // Pooled SQLite connections keep farm.db open; clearing them lets the folder be deleted.
        SqliteConnection.ClearAllPools();
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Only the id and description vary between tests; the id is what query.GetAsync looks up
    /// afterwards.
    /// </summary>
    private static PunnetType punnet(int id, string description) =>
        new(id, description, description, 250, 8, false, id, 1.2m, null, null, false, "Punnet", "Tray", "STR");

    [Fact]
    public async Task Command_SentThroughMediator_IsRunByServer_AndItsResultIsSyncedIntoTheLocalStore()
    {
        // Create returns a query over farm.db and a slave that fills it from the server; the query
        // sees the server's result only after PullAll.
        var (query, slave) = new PunnetTypeDataFactory(dbPath, api, logger, TimeSpan.FromDays(1), TimeSpan.FromMinutes(5)).Create();
        var id = Guid.NewGuid();

        var sent = await mediator.SendAsync(new CreatePunnetTypeCommand(id, punnet(41, "Strawberry 250g"), 0.35m));

        Assert.True(sent.Success, sent.Message);
        // The command id is the key of the status query; the test expects exactly the tuple (true,
        // true, "accepted").
        Assert.Equal((true, true, "accepted"), await new CommandWebQuery(api).GetCommandStatusAsync(id));
        Assert.True((await slave.PullAll()).Success);
        Assert.Equal("Strawberry 250g", (await query.GetAsync(41)).Description);
        // A new query over the same database reads what the sync wrote to SQLite.
        var (reopened, _) = new PunnetTypeDataFactory(dbPath, api, logger, TimeSpan.FromDays(1), TimeSpan.FromMinutes(5)).Create();
        Assert.Equal("Strawberry 250g", (await reopened.GetAsync(41)).Description);
    }

    [Fact]
    public async Task Operation_SentThroughMediator_StaysOnTheClient()
    {
        var id = Guid.NewGuid();

        // An operation goes through the same mediator as a command, yet the server is expected to
        // hold no status for its id.
        var sent = await mediator.SendAsync(new BatchNumberGotIdOperation(id, Guid.NewGuid(), 5));

        Assert.True(sent.Success, sent.Message);
        Assert.Null(await new CommandWebQuery(api).GetCommandStatusAsync(id));
    }

    [Fact]
    public async Task Event_SavedLocally_IsPostedByEventSyncer_ButStayLocalEventsAreNot()
    {
        var uploaded = new PunnetTypeCreatedEvent(Guid.NewGuid(), punnet(42, "Strawberry 500g"), 0.4m);
        // The fruit grade event is the one expected to stay local: at the end only uploaded's id
        // is on the server.
        Assert.True((await mediator.SendAsync(new FruitGradeAddedEvent(Guid.NewGuid(), "3", "Jam"))).Success);
        Assert.True((await mediator.SendAsync(uploaded)).Success);

        eventSyncer.Start();
        // Polls at most 100 times at 100 ms, about ten seconds, ending early once the syncer's
        // Unsynced count plus the store's unsynchronised events reach zero.
        for (var i = 0; i < 100 && eventSyncer.Unsynced + (await eventStore.GetUnsynchronisedEvents()).Count() > 0; i++)
            await Task.Delay(100);

        Assert.Empty(await eventStore.GetUnsynchronisedEvents());
        // A sequence equality with one element, so any further event on the server, such as the
        // fruit grade one, fails the test.
        Assert.Equal([uploaded.Id], server.State.Events.Select(a => a.EventId));
        // Pulling after the upload shows the posted event's 500g punnet coming back from the
        // server into the local store.
        var (query, slave) = new PunnetTypeDataFactory(dbPath, api, logger, TimeSpan.FromDays(1), TimeSpan.FromMinutes(5)).Create();
        Assert.True((await slave.PullAll()).Success);
        Assert.Equal("Strawberry 500g", (await query.GetAsync(42)).Description);
    }

    [Fact]
    public void ParallelSyncer_WhoseChildrenAreInError_ReportsError()
    {
        // Two empty slaves are enough: the group is expected to report Error without any sync
        // being run.
        var group = new CompositeParallelSyncer(new EmptySyncSlave(), new EmptySyncSlave());

        Assert.Equal(SyncerStatus.Error, group.SyncroStatus);
    }

    [Fact]
    public async Task PalletsPulledThroughAFileDownload_LeaveNoTempFileBehind()
    {
        var station = "Shed-" + Guid.NewGuid().ToString("N");
        // The pallet goes straight into the server's pallet list under a station name no other
        // file holds, so a leftover download can be found by it.
        server.State.Lists["pallet"].Upsert(new PalletProto(null, null, Guid.NewGuid(), DateTimeOffset.Now, station, "manager", null, null, "GRO", DateTime.Today, null, null, null, "", []), 1);
        // A snapshot taken before the pull; only temp files that are new afterwards are searched.
        var tempFiles = () => Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp");
        var before = tempFiles().ToHashSet();

        var pulled = await new PalletWebQuery(api).PullSinceAsync(DateTimeOffset.Now.AddDays(-1));

        Assert.True(pulled.Success, pulled.Message);
        Assert.Equal(station, Assert.Single(pulled.Result).StationName);
        // Temp files of other programs may come and go meanwhile; only the download holds the station name.
        Assert.DoesNotContain(tempFiles().Except(before), f => { try { return File.ReadAllText(f).Contains(station); } catch (IOException) { return false; } });
    }
}
