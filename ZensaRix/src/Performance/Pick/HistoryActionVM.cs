/*
 * Lets a user review the pick records of one work session, filter them, and reassign them to a
 * different block. LoadSession fills four filter lists (blocks, stations, containers and
 * contractors), each headed by an "All" sentinel, and builds the full record list. Any change of a
 * filter's current item re-runs applyFilters, which narrows that list into HistoryRecords.
 * ExecuteChangePickBlock sends the IDs of the records currently shown, with the source and target
 * blocks, as one FixPickBlockCommand through the message stream. Lookup lists load once, and
 * blocks reload when the session's work date changes.
 */
using Prism.Mvvm;
using Prism.Commands;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using Yummy.App;
using Yummy.Contractors;
using Yummy.List;
using Yummy.Agronomy;
using Yummy.Picking;
using Yummy.Performance;
using Yummy.Types;
using GalviVan.DataStore;
using GalviVan.Agronomy;
using GalviVan.Lists;

namespace ZensaRix.Performance.Pick;

public class HistoryActionVM : BindableBase, ISessionAction
{
    private readonly IMessageStream mediator;
    private readonly FarmAppSettings farmApp;
    private readonly IContractorQuery contractorQuery;
    private readonly BlockLocalQuery blockQuery;
    private readonly TrayDefinitionLocalQuery tdefQuery;
    private readonly ICultivarQuery cultQuery;
    public List<Cultivar> cultivars;
    public List<Contractor> allContractors;
    public List<BlockDisplayVM> allblocks;
    public ObservableCollection<BlockDisplayVM> blocks;
    public ObservableCollection<BlockDisplayVM> newblocks;
    private ISessionStats session;
    public ObservableCollection<string> stations;
    List<TrayDefinition> trayDefinitions;
    public ObservableCollection<TrayDefinition> containers;
    public ObservableCollection<Contractor> contractors;
    public List<HistoryRecordDisplay> allRecords;
    /// <summary>
    /// Sentinel heading the source-block list; a selected BlockId of -1 means no block filter, and
    /// ExecuteChangePickBlock refuses it as a source.
    /// </summary>
    BlockDisplayVM nullBlock = new BlockDisplayVM() { BlockId = -1, BlockName = "All" };
    string nullStation = "All";
    /// <summary>
    /// Its PayslipDesc and Description are both "All", so selecting it switches off both container
    /// conditions in applyFilters.
    /// </summary>
    TrayDefinition nullTdef = new TrayDefinition(-1, 0, 0, "All", "All", 0.0f, false, 0.0f, default(int?), default(int?), default(decimal?), null!, null, false);
    /// <summary>
    /// Contractor sentinel with Id -1, compared by Id in applyFilters to mean no contractor filter.
    /// </summary>
    Contractor nullContractor = Contractor.CreateEmpty(-1, "All");

    public HistoryActionVM(
        IMessageStream mediator,
        IContractorQuery contractorQuery,
        BlockLocalQuery blockQuery,
        TrayDefinitionLocalQuery tdefQuery,
        ICultivarQuery cultQuery,
        FarmAppSettings farmApp
        )
    {
        this.mediator = mediator;
        // Starts as today, but the first LoadSession still loads blocks because allblocks is null
        // then.
        workDate = DateTime.Today;
        this.contractorQuery = contractorQuery;
        this.blockQuery = blockQuery;
        this.tdefQuery = tdefQuery;
        this.cultQuery = cultQuery;
        this.farmApp = farmApp;
        newblocks = new ObservableCollection<BlockDisplayVM>();
        NewBlocksCV = new(newblocks);
        blocks = new ObservableCollection<BlockDisplayVM>();
        BlocksCV = new(blocks);
        // Moving the current item of any filter view re-filters, including the MoveCurrentToFirst
        // calls in LoadSession and clearFilters; NewBlocksCV is not hooked because it only chooses
        // the move target.
        BlocksCV.CurrentChanged += filter_CurrentChanged;
        stations = new ObservableCollection<string>();
        StationsCV = new(stations);
        StationsCV.CurrentChanged += filter_CurrentChanged;
        containers = new ObservableCollection<TrayDefinition>();
        ContainersCV = new(containers);
        ContainersCV.CurrentChanged += filter_CurrentChanged;
        contractors = new ObservableCollection<Contractor>();
        ContractorsCV = new(contractors);
        ContractorsCV.CurrentChanged += filter_CurrentChanged;
        HistoryRecords = new ObservableCollection<HistoryRecordDisplay>();
        IsSaving = false;
        StartMoveCommand = new DelegateCommand(ExecuteStartMove);
        // Enabled only while IsSaving is false, so a second move cannot start while one is
        // awaiting its reply.
        ChangePickBlockCommand = new DelegateCommand(ExecuteChangePickBlock, CanSave);
        // The time text setters do not filter on their own, so edited times take effect only
        // through this command or a filter change.
        RefreshFilterCommand = new DelegateCommand(applyFilters);
        ClearFilterCommand = new DelegateCommand(clearFilters);
        GiveMeOtherLocationsCommand = new DelegateCommand(ExecuteOtherLocations);
    }


    private void filter_CurrentChanged(object? sender, EventArgs e)
    {
        applyFilters();
    }

    public string Title
    {
        get { return "history"; }
    }

    private DateTime workDate;
    public DateTime WorkDate => workDate;
    public ListCollectionView BlocksCV { get; private set; }
    public ListCollectionView NewBlocksCV { get; private set; }
    public ListCollectionView StationsCV { get; private set; }
    public ListCollectionView ContainersCV { get; private set; }
    public ListCollectionView ContractorsCV { get; private set; }
    public ObservableCollection<HistoryRecordDisplay> HistoryRecords { get; }

    private string? validationMessage;
    public string? ValidationMessage
    {
        get { return validationMessage; }
        set { validationMessage = value; RaisePropertyChanged("ValidationMessage"); }
    }

    /// <summary>
    /// Parsed against workDate by readStartTime and readEndTime; the default end of "23:59" has no
    /// seconds, so it means 23:59:00.
    /// </summary>
    private string? startTimeText = "00:00";
    public string? StartTimeText
    {
        get { return startTimeText; }
        set { startTimeText = value; RaisePropertyChanged(nameof(StartTimeText)); }
    }

    private string? endTimeText = "23:59";
    public string? EndTimeText
    {
        get { return endTimeText; }
        set { endTimeText = value; RaisePropertyChanged(nameof(EndTimeText)); }
    }

    private string? employeeIdText;
    public string? EmployeeIdText
    {
        get { return employeeIdText; }
        set { employeeIdText = value; RaisePropertyChanged(nameof(EmployeeIdText)); }
    }

    private bool showAllLocations;
    public bool ShowAllLocations
    {
        get { return showAllLocations; }
        set { showAllLocations = value; RaisePropertyChanged(); }
    }

    bool isMoving;
    public bool IsMoving
    {
        get { return isMoving; }
        set { isMoving = value; RaisePropertyChanged(); }
    }

    bool isSaving;
    public bool IsSaving
    {
        get { return isSaving; }
        set { isSaving = value; RaisePropertyChanged(); }
    }

    private string? divisionName;
    public string? DivisionName => divisionName;

    private string? locationName;
    public string? LocationName => locationName;

    public DelegateCommand RefreshFilterCommand { get; private set; }
    public DelegateCommand ClearFilterCommand { get; private set; }
    public DelegateCommand StartMoveCommand { get; private set; }
    public DelegateCommand ChangePickBlockCommand { get; private set; }
    public DelegateCommand GiveMeOtherLocationsCommand { get; private set; }

    private void ExecuteStartMove()
    {
        IsMoving = true;
    }

    private async void ExecuteChangePickBlock()
    {
        // The source must be a real block, not the "All" sentinel, because the command names a
        // single source block.
        if ((BlocksCV.CurrentItem as BlockDisplayVM) is not BlockDisplayVM b || b == nullBlock)
        {
            ValidationMessage = "select one source block to change";
            return;
        }
        if ((NewBlocksCV.CurrentItem as BlockDisplayVM) is not BlockDisplayVM c)
        {
            ValidationMessage = "select a target block";
            return;
        }
        ValidationMessage = "Moving...";
        IsSaving = true;
        // Disables the command for the duration of the send; the matching call after the await
        // enables it again.
        ChangePickBlockCommand.RaiseCanExecuteChanged();
        // Source location is the session's location, while the target location comes from the
        // chosen block and can differ after ExecuteOtherLocations. The record IDs come from
        // HistoryRecords, so only the records passing the current filters are moved.
        var cmd = new FixPickBlockCommand(
             Guid.NewGuid(),
             WorkDate,
             b.DivisionCode,
             session.LocationId,
             c.LocationId,
             b.BlockId,
             b.BlockName,
             c.BlockId,
             c.BlockName,
             HistoryRecords.Select(a => a.RecordId).ToArray()
             );
        var r = await mediator.SendAsync<FixPickBlockCommand>(cmd);
        // A successful move does not refresh the shown records; the message asks the user to
        // reload.
        ValidationMessage = r.Success ? "Saved. Reload to see the latest changes." : r.Message;
        IsSaving = false;
        ChangePickBlockCommand.RaiseCanExecuteChanged();
        IsMoving = false;
    }

    bool CanSave()
    {
        return !IsSaving;
    }

    /// <summary>
    /// Widens the target list to every block of the session's division, whatever its location; it
    /// relies on LoadSession having set allblocks and session.
    /// </summary>
    private void ExecuteOtherLocations()
    {
        ShowAllLocations = true;
        newblocks.Clear();
        foreach (var b in allblocks.Where(a => a.DivisionCode == session.DivisionCode).OrderBy(f => f.BlockName))
        {
            newblocks.Add(b);
        }
    }




    public async Task LoadSession(ISessionStats session, IEnumerable<PerfWorkerPay> perfRecords)
    {
        // Clearing allRecords makes the filter events fired while the lists are rebuilt below
        // return early from applyFilters, so filtering runs once at the end.
        allRecords = null;
        // loadLists must run before loadBlocks because BlockDisplayVM.FromBlock takes the cultivar
        // list.
        if (cultivars is null)
        {
            await this.loadLists();
        }
        // WorkDate still holds the previous session's date here, because workDate is updated only
        // after this check.
        if (allblocks is null || WorkDate != session.WorkDate)
        {
            await this.loadBlocks(session.WorkDate);
        }

        this.session = session;
        workDate = session.WorkDate;
        var div = session.DivisionCode;
        var loc = session.LocationId;

        divisionName = session.DivisionName;
        locationName = session.LocationName;
        // Only PerfPicker performances take part in the block, station, container and record
        // lists.
        var pickers = perfRecords.Where(a => a.Perf is PerfPicker).Select(a => a.Perf as PerfPicker);
        var events = pickers.SelectMany(static a => a!.Events);


        // Target blocks default to those at the session's own division and location, sorted by
        // name, with the first one selected.
        newblocks.Clear();
        foreach (var b in allblocks.Where(a => a.DivisionCode == div)
                                   .Where(a => a.LocationId == loc)
                                   .OrderBy(f => f.BlockName))
        {
            newblocks.Add(b);
        }
        NewBlocksCV.MoveCurrentToFirst();
        ShowAllLocations = false;
        // find blocks from events

        // Get blocks based on division and location
        blocks.Clear();
        // Source choices are limited to blocks of this division and location that have at least
        // one pick event.
        var blockOptions = allblocks
                .Where(a => a.DivisionCode == div)
                .Where(a => a.LocationId == loc)
                .Where(a => events.Any(e => e.BlockId == a.BlockId))
                .OrderBy(f => f.BlockName);
        blocks.Add(this.nullBlock);
        foreach (var b in blockOptions)
        {
            blocks.Add(b);
        }
        BlocksCV.MoveCurrentToFirst();

        // Get stations from the pick events
        var stationChoices = pickers
            .SelectMany(static a => a!.Events)
            .Select(static a => a.StationName).Distinct();
        stations.Clear();
        stations.Add(this.nullStation);
        foreach (var s in stationChoices)
        {
            stations.Add(s);
        }
        StationsCV.MoveCurrentToFirst();

        // Get all containers based on div
        containers.Clear();
        // A tray definition with no division is shared and offered too; it is listed only when
        // some event's unit name and detail equal its payslip description and description.
        var contComboChoices = trayDefinitions.Where(a => a.DivisionCode == div || a.DivisionCode == null)
                                              .Where(a => events.Any(e => e.UnitName == a.PayslipDesc && e.UnitDetail == a.Description));
        containers.Add(nullTdef);
        foreach (var t in contComboChoices)
        {
            containers.Add(t);
        }
        ContainersCV.MoveCurrentToFirst();
        // Get worker ids who picked last selection

        var conIds = perfRecords.Select(a => a.Perf.ContractorId).Distinct().ToArray();
        contractors.Clear();
        var contChoices = allContractors.Where(a => conIds.Contains(a.Id));
        contractors.Add(this.nullContractor);
        foreach (var c in contChoices)
        {
            contractors.Add(c);
        }
        ContractorsCV.MoveCurrentToFirst();

        HistoryRecords.Clear();
        // allRecords holds every picker record of the session; HistoryRecords receives only the
        // filtered subset.
        allRecords = HistoryRecordDisplay.FromPerformance(
                    perfRecords.Where(a => a.Perf is PerfPicker)
                               .Select(a => a.Perf as PerfPicker)!,
                    allblocks,
                    session.GetUnits()
            ).ToList();

        applyFilters();

        RaisePropertyChanged(nameof(DivisionName));
        RaisePropertyChanged(nameof(LocationName));
        RaisePropertyChanged(nameof(WorkDate));
    }

    public void Clear()
    {
    }

    private async Task loadLists()
    {
        // All three queries start before any is awaited, so they can run at the same time.
        var tC = cultQuery.GetAllAsync();
        var g = tdefQuery.GetAllAsync();
        var tCon = contractorQuery.GetAllAsync();
        var tDef = await g;
        trayDefinitions = new List<TrayDefinition>(tDef);
        var cList = await tC;
        this.cultivars = new List<Cultivar>(cList);
        this.allContractors = (await tCon).ToList();
    }

    private async Task loadBlocks(DateTime date)
    {
        var blks = await blockQuery.GetAllAsync();
        // Only blocks active on the work date are kept, which is why a change of date forces a
        // reload.
        var activeBlocks = Yummy.Agronomy.Block.FindActiveOnDate(blks, date);
        this.allblocks = new(
                      activeBlocks.Select(a => BlockDisplayVM.FromBlock(a, cultivars))
                  );
    }



    public void applyFilters()
    {
        if (allRecords is null) return;
        ValidationMessage = null;
        // A null current item, such as a view with no items, falls back to the sentinel and
        // therefore to no filtering.
        var bId = ((BlocksCV.CurrentItem as BlockDisplayVM) ?? nullBlock).BlockId;
        var cId = ((ContractorsCV.CurrentItem as Contractor) ?? nullContractor).Id;
        var uName = ((ContainersCV.CurrentItem as TrayDefinition) ?? nullTdef).PayslipDesc;
        var uDetail = ((ContainersCV.CurrentItem as TrayDefinition) ?? nullTdef).Description;
        var sName = (StationsCV.CurrentItem as string) ?? nullStation;
        // A start or end time that will not parse stops filtering and leaves the previously shown
        // records in place.
        var stResult = readStartTime();
        if (!stResult.Success)
        {
            ValidationMessage = stResult.Message;
            return;
        }
        var etResult = readEndTime();
        if (!etResult.Success)
        {
            ValidationMessage = etResult.Message;
            return;
        }
        var startTime = stResult.Result;
        var endTime = etResult.Result;
        // Both time bounds are inclusive. For example, with start 06:00 and end 12:00, a pick at
        // 12:00:00 is kept and one at 12:00:30 is dropped.
        var ret = allRecords.Where(a => bId == nullBlock.BlockId || a.BlockId == bId)
                     .Where(a => cId == nullContractor.Id || a.ContractorId == cId)
                     .Where(a => uName == nullTdef.PayslipDesc || a.UnitName == uName)
                     .Where(a => uDetail == nullTdef.Description || a.UnitDetail == uDetail)
                     .Where(a => sName == nullStation || a.StationName == sName)
                     .Where(a => a.PickedAt >= startTime && a.PickedAt <= endTime)
                     .OrderBy(a => a.PickedAt);
        HistoryRecords.Clear();
        foreach (var e in ret)
        {
            HistoryRecords.Add(e);
        }
    }

    private void clearFilters()
    {
        BlocksCV.MoveCurrentToFirst();
        ContractorsCV.MoveCurrentToFirst();
        ContainersCV.MoveCurrentToFirst();
        StationsCV.MoveCurrentToFirst();
        // Resetting with seconds makes the range cover the whole day, including picks during the
        // last minute.
        StartTimeText = "00:00:00";
        EndTimeText = "23:59:59";
        applyFilters();
    }

    ResultMessage<DateTime> readStartTime()
    {
        // Joins the work date in yyyy-MM-dd form with the typed text, so "06:30" becomes 06:30 on
        // the work date. Parsing follows the current culture.
        if (!DateTime.TryParse(workDate.ToString("yyyy-MM-dd") + " " + startTimeText, out var st))
        {
            return ResultMessage<DateTime>.Fail("don't understand the start time");
        }
        return ResultMessage<DateTime>.Succeed(st, "");
    }
    ResultMessage<DateTime> readEndTime()
    {
        if (!DateTime.TryParse(workDate.ToString("yyyy-MM-dd") + " " + endTimeText, out var st))
        {
            return ResultMessage<DateTime>.Fail("don't understand the end time");
        }
        return ResultMessage<DateTime>.Succeed(st, "");
    }

}
