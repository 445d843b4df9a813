/*
 * Tests each kind of local store against a real SQLite file in a per-test temp folder. Most tests
 * first run ensureFarmDbCreatedAsync, which wipes a file not made by migrations and then migrates
 * it; two tests prepare the file themselves beforehand, one with a foreign table and one at an
 * early migration, to drive that path. Stores are built from the database path and a logger, some
 * with a time window, then fed through merge, insert, update, remove or consumed events and read
 * back through their queries. Two tests need no database: one uses a memory store and one a JSON
 * config file. Dispose clears the connection pools before deleting the folder, since pooled
 * connections keep the file open.
 */
using GalviVan.App;
using GalviVan.DataStore;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Yummy.Agronomy;
using Yummy.Employees;
using Yummy.List;
using Yummy.Packing;
using Yummy.Logging;
using Yummy.Picking;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Tests;

/// <summary>
/// The client's local SQLite store, on files in a temp folder, made the way the farm app makes it.
/// </summary>
public class LocalStoreTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so no two tests share a folder or database.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("galvivan").FullName;
    private readonly string dbPath;
    private readonly ILoggerFacade logger = new EmptyLogger();

    public LocalStoreTests() => dbPath = Path.Combine(folder, "farm.db");

    public void Dispose()
    {
        // Without clearing the pools an open pooled connection would keep farm.db in use and the
        // delete could fail.
        SqliteConnection.ClearAllPools();
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// The steps of FarmAppService.EnsureFarmDBCreatedAsync.
    /// </summary>
    private async Task ensureFarmDbCreatedAsync()
    {
        using var db = new ClientDataStoreContext(dbPath);
        // The wipe runs only for a file that exists but was not made by migrations, so migrations
        // do not meet tables they did not create, such as the Cultivar table of the test below; a
        // missing file goes straight to MigrateAsync, which creates it.
        if (db.DatabaseExists() && !await db.IsCreatedWithMigrations())
            db.WipeTheDatabase();
        await db.Database.MigrateAsync();
    }

    [Fact]
    public async Task NewDatabase_IsMigratedFromNothing_AndHoldsEveryTableTheStoresUse()
    {
        await ensureFarmDbCreatedAsync();

        using var db = new ClientDataStoreContext(dbPath);
        Assert.True(await db.IsCreatedWithMigrations());
        Assert.Empty(await db.Database.GetPendingMigrationsAsync());
        // SELECT with LIMIT 0 reads no rows, but SQLite still has to resolve every table and
        // column of the EF model, so any one missing throws and fails the test.
        foreach (var entity in db.Model.GetEntityTypes())
        {
            // Column names are bracket-quoted so that names which are SQL keywords still parse.
            var columns = string.Join(",", entity.GetProperties().Select(a => "[" + a.GetColumnName() + "]"));
            await db.Database.ExecuteSqlRawAsync($"SELECT {columns} FROM [{entity.GetTableName()}] LIMIT 0");
        }
    }

    [Fact]
    public async Task DatabaseNotMadeByMigrations_IsWipedAndRebuilt()
    {
        // A Cultivar table with one Junk column and no migration history makes
        // IsCreatedWithMigrations false, sending ensureFarmDbCreatedAsync down its wipe path.
        using (var conn = new SqliteConnection("Filename=" + dbPath))
        {
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "CREATE TABLE Cultivar (Junk TEXT)";
            cmd.ExecuteNonQuery();
        }

        await ensureFarmDbCreatedAsync();

        var store = new CultivarDataStore(dbPath, logger);
        // A real cultivar would not fit the junk table, so a successful insert shows the migrated
        // table replaced it.
        Assert.True(await store.InsertManyAsync([new Cultivar(Guid.NewGuid(), 1, "Albion", null, "STRAW", null)]));
    }

    /// <summary>
    /// Each call makes a new guid, so every pick is a separate record; block and station are the
    /// only varying inputs.
    /// </summary>
    private static PickRecord pick(DateTimeOffset at, int blockId, string station = "Shed1")
        => new(null, Guid.NewGuid(), 7, at, 1, 1, 1, 2.5f, 0.3f, 1, blockId, null, null, station, null, null);

    [Fact]
    public async Task WindowedStore_MergesQueriesByPeriodAndLocation_AppliesEvents_AndDropsOld()
    {
        await ensureFarmDbCreatedAsync();
        var now = DateTimeOffset.Now;
        // Block 5 is stored with the 3 that GetPickingDataByLocation is later asked for, so the
        // pick on block 5 is found by that query and the pick on block 99 is not.
        var blocks = new BlockDatastore(dbPath, logger, TimeSpan.FromDays(30));
        Assert.True(await blocks.MergeAsync([new Block(5, 12, "North", now.Date.AddYears(-1), null, 3, Guid.NewGuid(), null, null, null, null)]));
        var store = new PickRecordDatastore(dbPath, logger, TimeSpan.FromDays(30));
        var today = pick(now, 5);
        var old = pick(now.AddDays(-60), 5);
        var elsewhere = pick(now, 99, "Shed2");

        Assert.True(await store.MergeAsync([today, old, elsewhere]));
        // Merging the same guid again replaces the row: today's pick ends with a net weight of 3
        // instead of 2.5.
        Assert.True(await store.MergeAsync([today with { NetWeight = 3f }]));
        // The event is applied to the stored row, moving today's pick from employee 7 to 8, as the
        // tuple (3f, 8) below shows.
        await store.ConsumeAsync(Envelope<PickRecordEmployeeUpdatedEvent>.Create(new PickRecordEmployeeUpdatedEvent(Guid.NewGuid(), today.PickRecordGuid, 8), "ORG", "user", "Shed1"));

        var period = (await store.GetPeriodAsync(now.AddDays(-1), now.AddDays(1))).ToList();
        // Yesterday to tomorrow holds today's pick and the Shed2 pick, 2 records; the 60-day-old
        // pick lies outside.
        Assert.Equal(2, period.Count);
        var updated = Assert.Single(await store.GetPickingDataByLocation(now.Date, now.Date.AddDays(1), [3]));
        Assert.Equal((3f, 8), (updated.NetWeight, updated.EmployeeId));

        // With the 30-day window, clearing drops the 60-day-old pick, while the block store keeps
        // its block.
        Assert.True(await store.ClearOldAsync());
        Assert.DoesNotContain(await store.GetAllAsync(), a => a.PickRecordGuid == old.PickRecordGuid);
        Assert.Single(await blocks.GetSinceAsync(now.AddDays(-1)));
    }

    [Fact]
    public void TeamPickMemoryStore_ByLocation_GivesOnlyThePicksOfTheAskedDays()
    {
        var today = DateTime.Today;
        // Each pick is at 9 am on its day; the 5-days-old one is inside the 30-day window but
        // outside the asked day, so only today's comes back.
        TeamPick teamPick(DateTime at) => new(Guid.NewGuid(), null, 4, 3, null, at, 101, 1, 1, 2.5f, 0.3f, 12, "Shed1", null);
        var store = new TeamPickMemoryStore(TimeSpan.FromDays(30));
        store.LoadAll([teamPick(today.AddHours(9)), teamPick(today.AddDays(-5).AddHours(9))]);
        var block = new Block(5, 12, "North", today.AddYears(-1), null, 3, Guid.NewGuid(), null, null, null, null);

        var picks = store.GetPickingDataByLocation(today, today.AddDays(1), [3], [block]);

        Assert.Equal(today.AddHours(9), Assert.Single(picks).PickedAt);
    }

    [Fact]
    public async Task PickedTrays_ReachTheTrayStoreThroughTheLocalQuery()
    {
        await ensureFarmDbCreatedAsync();
        var store = new PickTrayDatastore(dbPath, logger, TimeSpan.FromDays(30));
        var query = new GalviVan.Picking.PickTrayLocalQuery(store, new PickTrayMemoryStore(TimeSpan.FromDays(2)));
        var container = new ScannedPickRecord(Guid.NewGuid(), 7, (1, Guid.NewGuid()), 100, 1, 1, 4f, 1f, 5, null, null, 2, [],
            [(101, Guid.NewGuid()), (102, Guid.NewGuid())]);
        var picked = new PickRecordAddedEvent(Guid.NewGuid(), DateTimeOffset.Now, null, [container], "Shed1", null, null);

        // The event is given to the local query, not the store, yet the trays show up both in the
        // store and through the query's GetSinceAsync.
        await query.ConsumeAsync(Envelope<PickRecordAddedEvent>.Create(picked, "ORG", "user", "Shed1"));

        var trays = (await store.GetAllAsync()).OrderBy(a => a.TrayNumber).ToList();
        // The two trays come from the container's last list, numbers 101 and 102, each expected
        // with the container's pick record guid.
        Assert.Equal([101, 102], trays.Select(a => a.TrayNumber));
        Assert.All(trays, a => Assert.Equal((container.PickRecordGuid, 0.5f), (a.PickRecordGuid, a.EmptyWeight)));
        Assert.Equal(2, (await query.GetSinceAsync(DateTimeOffset.Now.AddHours(-1))).Count());
    }

    [Fact]
    public async Task ChangeTrackingStore_AppliesInsertsUpdatesAndDeletes_AndKeepsItsVersion()
    {
        await ensureFarmDbCreatedAsync();
        var store = new EmployeeHourlyPayRateDatastore(dbPath, logger);

        // Records apply in order: employee 1 is inserted at 25 then updated to 27.5, employee 2 is
        // inserted at 26 then deleted, leaving one rate, 27.5.
        Assert.True(await store.MergeAsync([
            new ChangeTrackingRecord<EmployeeHourlyPayRate>(new EmployeeHourlyPayRate(1, 25), 'I', 1),
            new ChangeTrackingRecord<EmployeeHourlyPayRate>(new EmployeeHourlyPayRate(2, 26), 'I', 1),
            new ChangeTrackingRecord<EmployeeHourlyPayRate>(new EmployeeHourlyPayRate(1, 27.5), 'U', 2),
            new ChangeTrackingRecord<EmployeeHourlyPayRate>(new EmployeeHourlyPayRate(2, 0), 'D', 3)]));
        // The version is stored apart from the merge; GetSyncVersionAsync then reads back 3.
        await store.SetSyncVersionAsync(DateTimeOffset.Now, 3);

        Assert.Equal(new EmployeeHourlyPayRate(1, 27.5), Assert.Single(await store.GetAllAsync()));
        Assert.Equal(3, await store.GetSyncVersionAsync());
    }

    [Fact]
    public async Task TeamStore_SavesTeamsAsMembersAndAssemblesThemBack()
    {
        await ensureFarmDbCreatedAsync();
        var store = new TeamDataStore(dbPath, logger, TimeSpan.FromDays(30));
        var day = DateTime.Today;

        // The 90-day-old team lies outside today's period yet still counts in GetAllAsync, so
        // inserting keeps records older than the 30-day window.
        Assert.True(await store.InsertManyAsync([new Team(1, day, 3, [10, 11]), new Team(2, day.AddDays(-90), 3, [12])]));

        var team = Assert.Single(await store.GetPeriodAsync(day, day.AddDays(1)));
        // Members may come back in any order, hence Order() before comparing.
        Assert.Equal([10, 11], team.Employees.Order());
        Assert.Equal(2, (await store.GetAllAsync()).Count());
    }

    [Fact]
    public async Task RecordStore_KeepsThingsAsJsonByTypeAndKey()
    {
        await ensureFarmDbCreatedAsync();
        var store = new SqliteDataStore(dbPath, logger);
        var first = new Division("STRAW", "Strawberries", true, false, "CC1");

        await store.InsertAsync(first, 1);
        // Keys come from the selector: STRAW maps to 1, the key it was first inserted under, so
        // its name becomes "Strawberry"; RASP gets 2, making two records.
        await store.MergeAsync([new Division("STRAW", "Strawberry", true, false, "CC1"), new Division("RASP", "Raspberries", false, false, "CC2")], a => a.DivisionCode == "STRAW" ? 1 : 2);

        Assert.Equal("Strawberry", (await store.GetAsync<Division>(1)).Name);
        Assert.Equal(2, (await store.GetRecordsAsync<Division>()).Count());
    }

    private static Pallet pallet(DateTimeOffset packedAt)
        => new(null, null, Guid.NewGuid(), packedAt, "Shed1", "user", null, null, "GRO", packedAt.Date, null, null, null, "", []);

    [Fact]
    public async Task FileCacheStore_KeepsPalletsByDay_AndReadsThemAllBack()
    {
        await ensureFarmDbCreatedAsync();
        var store = new PalletDataStore(dbPath, Path.Combine(folder, "ORG"), logger, TimeSpan.FromDays(30));
        var yesterday = pallet(DateTimeOffset.Now.AddDays(-1));
        var today = pallet(DateTimeOffset.Now.AddMinutes(-5));

        Assert.True(await store.InsertManyAsync([yesterday, today]));
        Assert.Equal(2, (await store.GetAllAsync()).Count());
        Assert.True(await store.RemoveAsync(yesterday));

        Assert.Equal(today.PalletGuid, Assert.Single(await store.GetAllAsync()).PalletGuid);
    }

    [Fact]
    public async Task UserConfig_ThatCannotBeRead_IsNotOverwrittenBySave()
    {
        // The test writes the file at the path LocalConfig reads, the config name plus ".json" in
        // the folder.
        var file = Path.Combine(folder, LocalConfig.UserConfigFile + ".json");
        const string saved = "{\"username\":\"manager\",\"OrgCodeKey\":\"HF\"}";
        await File.WriteAllTextAsync(file, saved);
        var config = new LocalConfig(folder, LocalConfig.UserConfigFile, logger);

        // Another program holds the file open, so it cannot be read.
        using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            await config.LoadAsync();
        config.Set("username", "other");
        // After a load that failed, Save is expected to return false and leave the file's text
        // exactly as it was.
        Assert.False(await config.Save());

        Assert.Equal(saved, await File.ReadAllTextAsync(file));
    }

    [Fact]
    public async Task PayRateWithABlankSessionTitle_CanBeUpdatedAndRemoved()
    {
        await ensureFarmDbCreatedAsync();
        var store = new ClientUnitPayRateDatastore(dbPath, logger);
        // The session title is an empty string, and the test checks that update and remove still
        // find the row by it.
        var rate = new Yummy.Performance.ClientUnitPayRate(3, "STRAW", "tray", 12, "", 1.25, 1);
        Assert.True(await store.InsertManyAsync([rate]));

        Assert.True(await store.UpdateAsync(rate with { Rate = 1.40 }));
        Assert.Equal(1.40, Assert.Single(await store.GetAllAsync()).Rate);

        Assert.True(await store.RemoveAsync(rate));
        Assert.Empty(await store.GetAllAsync());
    }

    [Fact]
    public async Task ExpressCreationOfAnEmployeeAlreadyHeld_KeepsTheWorkerLink()
    {
        await ensureFarmDbCreatedAsync();
        var store = new EmployeeDataStore(dbPath, logger);
        Assert.True(await store.MergeAsync([new EmployeeSummary(5, "Ann", "Lee", null, true, 7, null, 900)]));
        var query = new GalviVan.Employees.EmployeeLocalQuery(store, new EmployeeMemoryStore(), null, null);
        // GetAllAsync runs first, so the query has read employee 5 before the operation arrives.
        await query.GetAllAsync();
        var created = new ExpressEmployeeCreatedOperation(Guid.NewGuid(), 5, "Ann", "Lee", "Annie", 7, null);

        await query.ConsumeAsync(Envelope<ExpressEmployeeCreatedOperation>.Create(created, "ORG", "user", "Shed1"));

        // Both the stored row and the query's answer must still hold worker id 900 after the
        // operation.
        Assert.Equal(((long?)900, (long?)900), ((await store.Get(5)).WorkerId, (await query.GetAsync(5)).WorkerId));
    }

    [Fact]
    public async Task PickBoxRows_OfAnOlderDatabase_SurviveTheUpgrade()
    {
        using (var db = new ClientDataStoreContext(dbPath))
        {
            // Migrating only up to the named migration gives the schema an older client left; the
            // row is then inserted with raw SQL for that schema.
            await db.Database.MigrateAsync("20191205141035_1.0.21");
            await db.Database.ExecuteSqlRawAsync(
                "INSERT INTO PickBox (PickBoxGuid, EmployeeId, SequenceNumber, PickedAt, FieldNumber, FillFactorDenominator, FillFactorNumerator, EmptyWeight, NetWeight, TrayNumber) VALUES ({0}, 7, 3, 0, 5, 1, 1, 0.5, 2.5, 101)",
                Guid.NewGuid().ToString());
        }

        // That file was made by migrations, so no wipe happens and only the remaining migrations
        // run over the existing row.
        await ensureFarmDbCreatedAsync();

        using var conn = new SqliteConnection("Filename=" + dbPath);
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT count(*) FROM PickBox";
        // SQLite returns count(*) as a 64-bit integer, hence 1L.
        Assert.Equal(1L, cmd.ExecuteScalar());
    }
}
