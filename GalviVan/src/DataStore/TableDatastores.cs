/*
 * Declares the concrete stores, each a TableDatastore bound to one table and sync entry name, and
 * for time-windowed records a time selector and usually an employee selector. Some stores add
 * writes or queries: pick trays are built from added pick records, pick record change events
 * rewrite stored records through one shared helper, warnings are accepted and batches get their
 * server ids. Block and block row stores swap the time filters for their types' own in-effect
 * rules, which ClearOldAsync also goes through. Picking queries cut their dates to whole days.
 */
using Microsoft.EntityFrameworkCore;
using GalviVan.Work;
using Yummy.Agronomy;
using Yummy.Equipment;
using Yummy.List;
using Yummy.Logging;
using Yummy.Packing;
using Yummy.Packing.PunnetIssue;
using Yummy.Packing.Waste;
using Yummy.Performance;
using Yummy.Picking;
using Yummy.Types;
using Yummy.Work;

namespace GalviVan.DataStore;

// Lists, replaced whole by their sync slaves.

public class ActivitiesDatastore(string fullPath, ILoggerFacade logger)
    : TableDatastore<TimesheetActivityDto, int>(fullPath, logger, "activity");

/// <summary>
/// With no time selector, GetSinceAsync and GetPeriodAsync return every row and ClearOldAsync
/// deletes nothing.
/// </summary>
public class LocationDataStore(string fullPath, ILoggerFacade logger)
    : TableDatastore<Location, int>(fullPath, logger, "location");

public class TrayDefinitionDatastore(string fullPath, ILoggerFacade logger)
    : TableDatastore<TrayDefinition, int>(fullPath, logger, "traydefinition");

public class VehiclesDataStore(string fullPath, ILoggerFacade logger)
    : TableDatastore<Vehicle, Guid>(fullPath, logger, "vehicle");

public class WarningTypesDatastore(string fullPath, ILoggerFacade logger)
    : TableDatastore<WarningType, int>(fullPath, logger, "warningtype");

// Records kept for a window of time.

public class TimesheetDatastore(string fullPath, ILoggerFacade logger, TimeSpan keepWindow)
    : TableDatastore<RawTimesheetRecord, Guid>(fullPath, logger, "timesheet", keepWindow, a => a.Timestamp, a => a.EmployeeId);

/// <summary>
/// The employee selector only filters when a caller passes an employee id.
/// </summary>
public class PackedTrayDatastore(string fullPath, ILoggerFacade logger, TimeSpan keepWindow)
    : TableDatastore<PackedTray, Guid>(fullPath, logger, "packedtray", keepWindow, a => a.PackedAt, a => a.EmployeeId);

public class PackWasteDatastore(string fullPath, ILoggerFacade logger, TimeSpan keepWindow)
    : TableDatastore<PackWaste, Guid>(fullPath, logger, "packwaste", keepWindow, a => a.WeighedAt, a => a.EmployeeId);

public class WorkerTagHistoryDataStore(string fullPath, ILoggerFacade logger, TimeSpan keepWindow)
    : TableDatastore<WorkerTagLocalHistory, Guid>(fullPath, logger, "workertaghistory", keepWindow, a => a.TimeAssigned, a => a.EmployeeId);

public class PickSequenceDatastore(string fullPath, ILoggerFacade logger, TimeSpan keepWindow)
    : TableDatastore<PickSequence, Guid>(fullPath, logger, "picksequence", keepWindow, a => a.PickedAt, a => a.EmployeeId);

/// <summary>
/// SelectMany yields nothing for a container with no trays, so the division never runs with zero; a
/// container with empty weight 6 and three trays gives each tray 2. MergeAsync updates rows whose
/// key is already stored and adds the rest.
/// </summary>
public class PickTrayDatastore(string fullPath, ILoggerFacade logger, TimeSpan keepWindow)
    : TableDatastore<PickTray, Guid>(fullPath, logger, "picktray", keepWindow, a => a.PickedAt, a => a.EmployeeId), IAsyncMessageConsumer<PickRecordAddedEvent>
{
    /// <summary>
    /// Keeps each tray scanned with the pick's containers; a container's empty weight is shared
    /// evenly among its trays.
    /// </summary>
    public Task ConsumeAsync(IEnvelope<PickRecordAddedEvent> message) => MergeAsync(message.TBody.Containers
        .SelectMany(c => c.Trays.Select(t => new PickTray(null, t.trayGuid, c.PickRecordGuid, c.EmployeeId, message.TBody.PickedAt, t.trayNumber, c.EmptyWeight / c.Trays.Count())))
        .ToList());
}

/// <summary>
/// No employee selector, so an employee id given to GetSinceAsync or GetPeriodAsync filters
/// nothing.
/// </summary>
public class BatchNumberDatastore(string fullPath, ILoggerFacade logger, TimeSpan keepWindow)
    : TableDatastore<BatchNumber, Guid>(fullPath, logger, "batchnumber", keepWindow, a => a.StartTime)
{
    /// <summary>
    /// Gives the batch the id the server handed out; an unknown batch changes nothing.
    /// </summary>
    public Task<bool> UpdateBatchSequenceNumber(Guid batchGuid, int newBatchId) => WriteAsync(async db =>
        (await db.Set<BatchNumber>().FindAsync(batchGuid))?.SetNumber(newBatchId));
}

/// <summary>
/// Loads every row and sorts in memory; with several punnets of the type, the one with the latest
/// IssuedAt gives the quantity.
/// </summary>
public class PackingPunnetDatastore(string fullPath, ILoggerFacade logger, TimeSpan keepWindow)
    : TableDatastore<PackingPunnet, Guid>(fullPath, logger, "packingpunnet", keepWindow, a => a.IssuedAt, a => a.EmployeeId)
{
    /// <summary>
    /// The quantity of the latest punnets of this type held, or null when there are none.
    /// </summary>
    public async Task<int?> GetLatestQuantityAsync(int punnetTypeId)
        => (await GetAllAsync()).Where(a => a.PunnetTypeId == punnetTypeId).OrderByDescending(a => a.IssuedAt).FirstOrDefault()?.Quantity;
}

/// <summary>
/// The employee filter matches on IssuedFor, the employee the warning was issued to.
/// </summary>
public class WarningDatastore(string fullPath, ILoggerFacade logger, TimeSpan keepWindow)
    : TableDatastore<Warning, Guid>(fullPath, logger, "warning", keepWindow, a => a.IssuedAt, a => a.IssuedFor)
{
    /// <summary>
    /// Marks the warnings accepted now; ids not held are skipped.
    /// </summary>
    public Task<bool> AcceptWarnings(IEnumerable<Guid> warningIds) => WriteAsync(async db =>
    {
        // All ids are saved in the single SaveChangesAsync of WriteAsync, so one failure saves
        // none of them.
        foreach (var id in warningIds)
        {
            var w = await db.Set<Warning>().FindAsync(id);
            // A new Warning is built from the stored fields with DateTime.Now passed in, and
            // SetValues copies it onto the tracked row, so it is saved as an update under the same
            // id.
            if (w is not null)
                db.Entry(w).CurrentValues.SetValues(new Warning(w.WarningId, w.StationName, w.IssuedAt, w.IssuedBy, w.IssuedFor, w.Tray, w.WarningType, w.IsPackerWarning, DateTime.Now, w.SystemCode));
        }
    });

    /// <summary>
    /// Warnings issued to an employee since the day and not yet accepted.
    /// </summary>
    public async Task<IEnumerable<Warning>> GetPendingWarningsAsync(DateTime day)
        => (await GetSinceAsync(day.Date)).Where(a => a.IssuedFor.HasValue && !a.AcceptedAt.HasValue).ToList();

    /// <summary>
    /// Starts at the week's start date with no upper bound, so warnings after the week are included
    /// too.
    /// </summary>
    public Task<IEnumerable<Warning>> GetPendingWarningsAsync(YummyWeek week) => GetPendingWarningsAsync(week.StartDate);
}

// Agronomy: a block or row counts while it is in effect, however long ago it took effect.

public class BlockDatastore(string fullPath, ILoggerFacade logger, TimeSpan keepWindow)
    : TableDatastore<Block, int>(fullPath, logger, "block", keepWindow, a => a.EffectiveDate)
{
    /// <summary>
    /// The employee id is ignored and the time of day dropped; because ClearOldAsync filters
    /// through Since, a block still in effect is kept however old its effective date.
    /// </summary>
    protected override IEnumerable<Block> Since(IEnumerable<Block> all, DateTimeOffset since, int? employeeId)
        => Block.FindActiveSince(all, since.Date);

    /// <summary>
    /// Both ends are cut to dates before the in-effect rule is applied.
    /// </summary>
    protected override IEnumerable<Block> Period(IEnumerable<Block> all, DateTimeOffset start, DateTimeOffset end, int? employeeId)
        => Block.FindActiveDuringPeriod(all, start.Date, end.Date);
}

public class BlockRowDatastore(string fullPath, ILoggerFacade logger, TimeSpan keepWindow)
    : TableDatastore<BlockRow, int>(fullPath, logger, "blockrow", keepWindow, a => a.EffectiveDate)
{
    /// <summary>
    /// Same as for blocks: ignores the employee id and keeps any row still in effect when old rows
    /// are cleared.
    /// </summary>
    protected override IEnumerable<BlockRow> Since(IEnumerable<BlockRow> all, DateTimeOffset since, int? employeeId)
        => BlockRow.FindActiveSince(all, since.Date);

    protected override IEnumerable<BlockRow> Period(IEnumerable<BlockRow> all, DateTimeOffset start, DateTimeOffset end, int? employeeId)
        => BlockRow.FindActiveDuringPeriod(all, start.Date, end.Date);
}

// Picking: the days are whole, from the start date up to, not including, the end date.

public class TeamPickDataStore(string fullPath, ILoggerFacade logger, TimeSpan keepWindow)
    : TableDatastore<TeamPick, Guid>(fullPath, logger, "teampick", keepWindow, a => a.PickedAt, a => a.TeamId), IClientPickingDatastore<TeamPick>
{
    /// <summary>
    /// From 3 March 14:00 to 5 March 09:00 this covers 3 March 00:00 up to 5 March 00:00, so picks
    /// on 5 March are left out.
    /// </summary>
    public async Task<IEnumerable<TeamPick>> GetPickingDataByLocation(DateTime startDate, DateTime endDate, IEnumerable<int> locationIds)
        => Period(await GetAllAsync(), startDate.Date, endDate.Date, null).Where(a => locationIds.Contains(a.LocationId)).ToList();

    /// <summary>
    /// Each location is listed once however many picks it had from the station.
    /// </summary>
    public async Task<IEnumerable<int>> GetPickingLocationsForStation(DateTime startDate, DateTime endDate, string stationName)
        => Period(await GetAllAsync(), startDate.Date, endDate.Date, null).Where(a => a.StationName == stationName).Select(a => a.LocationId).Distinct().ToList();
}

/// <summary>
/// Pick records find their location through their block, from the Block table of the same
/// database.
/// </summary>
public class PickRecordDatastore(string fullPath, ILoggerFacade logger, TimeSpan keepWindow)
    : TableDatastore<PickRecord, Guid>(fullPath, logger, "pickrecord", keepWindow, a => a.PickedAt, a => a.EmployeeId), IPickRecordClientPickingDatastore
{
    /// <summary>
    /// The block map comes from a second context opened here, mapping BlockId to LocationId from
    /// the same database file.
    /// </summary>
    private async Task<(IEnumerable<PickRecord> picks, Dictionary<int, int> blockLocations)> periodWithBlocks(DateTime startDate, DateTime endDate)
    {
        var picks = Period(await GetAllAsync(), startDate.Date, endDate.Date, null).ToList();
        using var db = new ClientDataStoreContext(fullPath);
        var blocks = await db.Set<Block>().AsNoTracking().ToDictionaryAsync(a => a.BlockId, a => a.LocationId);
        return (picks, blocks);
    }

    public async Task<IEnumerable<PickRecord>> GetPickingDataByLocation(DateTime startDate, DateTime endDate, IEnumerable<int> locationIds)
    {
        var (picks, blocks) = await periodWithBlocks(startDate, endDate);
        // A pick whose block is not in the Block table is left out.
        return picks.Where(a => blocks.TryGetValue(a.BlockId, out var location) && locationIds.Contains(location)).ToList();
    }

    public async Task<IEnumerable<int>> GetPickingLocationsForStation(DateTime startDate, DateTime endDate, string stationName)
    {
        var (picks, blocks) = await periodWithBlocks(startDate, endDate);
        // Picks with an unknown block are skipped before the lookup, so the indexer cannot miss.
        return picks.Where(a => a.StationName == stationName && blocks.ContainsKey(a.BlockId)).Select(a => blocks[a.BlockId]).Distinct().ToList();
    }

    /// <summary>
    /// Replaces the stored record with the changed copy; records not held are ignored.
    /// </summary>
    private Task<bool> change(Guid pickRecordGuid, Func<PickRecord, PickRecord> changed) => WriteAsync(async db =>
    {
        // An unknown guid changes nothing and WriteAsync still returns true.
        var rec = await db.Set<PickRecord>().FindAsync(pickRecordGuid);
        if (rec is not null)
            db.Entry(rec).CurrentValues.SetValues(changed(rec));
    });

    /// <summary>
    /// Deleting a record that is not held leaves the table as it is.
    /// </summary>
    public Task ConsumeAsync(IEnvelope<ClientPickRecordDeletedEvent> message)
        => DeleteAsync([message.TBody.PickRecordGuid]);

    public Task ConsumeAsync(IEnvelope<PickRecordBlockComboUpdatedEvent> message)
        => change(message.TBody.PickRecordGuid, a => a with { BlockId = message.TBody.BlockId, RowId = message.TBody.RowId, CellId = message.TBody.CellId });

    public Task ConsumeAsync(IEnvelope<PickRecordContainerTypeUpdatedEvent> message)
        => change(message.TBody.PickRecordGuid, a => a with { UnitId = message.TBody.UnitId });

    public Task ConsumeAsync(IEnvelope<PickRecordQuantityUpdatedEvent> message)
        => change(message.TBody.PickRecordGuid, a => a with { FillFactorNumerator = message.TBody.Numerator, FillFactorDenominator = message.TBody.Denominator });

    public Task ConsumeAsync(IEnvelope<PickRecordEmployeeUpdatedEvent> message)
        => change(message.TBody.PickRecordGuid, a => a with { EmployeeId = message.TBody.EmployeeId });

    /// <summary>
    /// The new weights are cast to float to match the record's weight fields.
    /// </summary>
    public Task ConsumeAsync(IEnvelope<PickRecordWeightUpdatedEvent> message)
        => change(message.TBody.PickRecordGuid, a => a with { NetWeight = (float)message.TBody.NewNetWeight, EmptyWeight = (float)message.TBody.NewEmptyWeight });
}
