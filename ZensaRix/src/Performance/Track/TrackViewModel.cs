/*
 * Loads cage scans for a chosen period, groups them into orbits, totals them, lets the user send
 * new weigh events and exports the orbit list to a spreadsheet. A period change from PeriodVM, or
 * a call to RunQuery, reaches onPeriodChanged and then runQuery. runQuery blocks overlapping runs
 * through the IsWorking flag, loads the reference lists once through loadLists, then fetches the
 * scans and rebuilds Orbits and the totals. Selecting an orbit builds an editor from the loaded
 * lists. The add editor NewCageScan is created in loadLists, so Add, Save and Cancel need a load
 * to have finished first.
 */
using System.Collections.ObjectModel;
using Prism.Commands;
using Yummy.App;
using ZensaRix.CommonViews;
using GalviVan.UI;
using Yummy.List;
using Yummy.Picking;
using Yummy.Types;
using GalviVan.Lists;

namespace ZensaRix.Performance.Track;

/// <summary>
/// Keeps its state in the collections and fields below and calls raise() after each state change so
/// that command enablement and IsWorking stay current in the UI.
/// </summary>
public class TrackViewModel : NavigationViewModelBase, ILoadByDate
{
    private readonly IMessageStream messageStream;
    private readonly ICageQuery cageQuery;
    private readonly ILocationQuery locationQuery;
    private readonly IDivisionQuery divisionQuery;
    private readonly TrayDefinitionLocalQuery tdefQuery;

    /// <summary>
    /// Stays null until a cage query succeeds, and loadLists treats null as not loaded yet;
    /// CageTypes is never null here, so only this field makes the load run again.
    /// </summary>
    private ObservableCollection<CageDto>? cageDtos;
    public ObservableCollection<CageOrbit> Orbits { get; } = new();
    public ObservableCollection<ICageScan> OrbitScans { get; } = new();
    public ObservableCollection<CageType> CageTypes { get; private set; } = new();
    private ObservableCollection<CageScanDisplay>? allScans;
    private PeriodViewModel periodVM;
    private bool hasStarted;

    readonly FarmAppSettings farmApp;
    readonly IAppConfig localUserConfig;
    DateTime workDate;
    DateTime startTime;
    DateTime endTime;
    string? message;
    bool isAdding;
    CageOrbit? selectedOrbit;
    IEnumerable<Location?>? locations;
    IEnumerable<Division?>? divisions;
    IEnumerable<TrayDefinition?>? trayDefinitions;
    string? containerName;
    string? trayContainerName;
    int totalCount;
    decimal totalKilos;
    decimal totalTrays;

    /// <summary>
    /// Creates only the period model so PeriodVM is non-null; the query services and the commands
    /// stay unset.
    /// </summary>
    public TrackViewModel()
        : base()
    {
        periodVM = new PeriodViewModel();
    }

    public TrackViewModel(
        ICageQuery cageQuery,
        FarmAppSettings farmApp,
        IMessageStream messageStream,
        ILocationQuery locationQuery,
        IDivisionQuery divisionQuery,
        TrayDefinitionLocalQuery tdefQuery
    )
    {
        Title = "Tracking";
        this.cageQuery = cageQuery;
        this.farmApp = farmApp;
        this.messageStream = messageStream;
        this.locationQuery = locationQuery;
        this.divisionQuery = divisionQuery;
        this.tdefQuery = tdefQuery;
        ExportCommand = new(ExecuteExport, CanExecuteExport);
        localUserConfig = farmApp.LocalConfig;
        periodVM = new PeriodViewModel();
        // Each period the picker reports reaches onPeriodChanged through this subscription.
        periodVM.Add24HoursToEndTime = true;
        periodVM.PeriodChanged.Subscribe(onPeriodChanged);
        ContainerName = "Bin"; // default until loadlist is called.
        TrayContainerName = ""; // default until loadlist is called.
        ExportCommand = new(ExecuteExport, CanExecuteExport);
        AddCommand = new(ExecuteAdd, CanExecuteAdd);
        SaveAddCommand = new(ExecuteSaveAdd, CanExecuteSaveAdd);
        CancelAddCommand = new(ExecuteCancelAdd);
        CloseOrbitCommand = new(ExecuteCloseOrbit);
    }

    public string? Message
    {
        get { return message; }
        set
        {
            message = value;
            RaisePropertyChanged();
            RaisePropertyChanged(nameof(HasMessage));
        }
    }

    public bool HasMessage
    {
        get { return !string.IsNullOrEmpty(message); }
    }

    public bool IsWorking
    {
        get { return periodVM.IsWorking; }
    }

    public bool IsAdding
    {
        get { return isAdding; }
        set
        {
            isAdding = value;
            RaisePropertyChanged();
        }
    }

    public bool IsOrbitSelected
    {
        get => SelectedOrbit != null;
        set
        {
            isAdding = value;
            RaisePropertyChanged();
        }
    }

    public PeriodViewModel PeriodVM
    {
        get { return periodVM; }
    }

    public CageOrbit? SelectedOrbit
    {
        get => selectedOrbit;
        set
        {
            selectedOrbit = value;
            // The editor gets the lists as they are now; before the first load finishes,
            // locations, divisions and trayDefinitions are passed as null. Setting null clears the
            // editor.
            SelectedOrbitEditor =
                value == null
                    ? null
                    : new CageOrbitVM(
                        selectedOrbit!,
                        CageTypes.ToArray(),
                        locations,
                        divisions,
                        trayDefinitions
                    );
            RaisePropertyChanged(nameof(IsOrbitSelected));
            RaisePropertyChanged(nameof(SelectedOrbitEditor));
        }
    }

    public CageOrbitVM? SelectedOrbitEditor { get; private set; }
    public CageScanEditVM? NewCageScan { get; private set; }

    public string? ContainerName
    {
        get { return containerName; }
        set
        {
            containerName = value;
            RaisePropertyChanged();
        }
    }

    public string? TrayContainerName
    {
        get { return trayContainerName; }
        set
        {
            trayContainerName = value;
            RaisePropertyChanged();
        }
    }

    public int TotalCount
    {
        get { return totalCount; }
        set
        {
            totalCount = value;
            RaisePropertyChanged();
        }
    }

    public decimal TotalKilos
    {
        get { return totalKilos; }
        set
        {
            totalKilos = value;
            RaisePropertyChanged();
        }
    }

    public decimal TotalTrays
    {
        get { return totalTrays; }
        set
        {
            totalTrays = value;
            RaisePropertyChanged();
        }
    }

    public DelegateCommand? ExportCommand { get; private set; }
    public DelegateCommand? AddCommand { get; private set; }
    public DelegateCommand? SaveAddCommand { get; private set; }
    public DelegateCommand? CancelAddCommand { get; private set; }
    public DelegateCommand? CloseOrbitCommand { get; private set; }

    private void ExecuteAdd()
    {
        // NewCageScan exists only after loadLists has finished, so until then Add does nothing.
        if (NewCageScan is null)
            return;
        IsAdding = true;
        NewCageScan.New(workDate, "weigh");
        raise();
    }

    private bool CanExecuteAdd()
    {
        // Add is disabled while an entry is open or while a query runs.
        return !IsAdding && !IsWorking;
    }

    private async void ExecuteSaveAdd()
    {
        // Read validates the editor; on failure the error is shown and add mode stays on so the
        // user can correct it.
        if (!NewCageScan!.Read(out CageWeighedEvent? weighed, out string? msgError))
        {
            Message = msgError;
            return;
        }
        try
        {
            ResultMessage rm = await messageStream.SendAsync(weighed);
            // On success the editor is reset but IsAdding stays true, so several weigh scans can
            // be entered in a row.
            if (rm.Success)
            {
                // the actual weigh scan event will be broadcast from the server
                NewCageScan.New(workDate, "weigh");
            }
            else
            {
                Message = rm.Message;
            }
        }
        catch (Exception ex)
        {
            Message = "ERROR!! " + ex.Message;
        }
        raise();
    }

    private bool CanExecuteSaveAdd() => IsAdding && !IsWorking;

    private void ExecuteCloseOrbit()
    {
        SelectedOrbit = null;
        raise();
    }

    private void ExecuteCancelAdd()
    {
        // Resets the editor for a later Add and leaves add mode.
        NewCageScan!.New(workDate, "weigh");
        IsAdding = false;
        raise();
    }

    private async void ExecuteExport()
    {
        // One row per orbit, as the page lists them.
        var rows = new List<object>();
        // Header order must match the value order of each data row below, column for column.
        rows.Add(new[] { "Cage", "Type", "Division", "Location", "FillStation", "WeighStation", "Fill", "Capacity", "CageKgs", "GrossKgs", "NetKgs", "FillStart", "FillEnd", "Loaded", "Weighed", "Stored", "Packed", "Scans" });
        foreach (var o in Orbits)
            rows.Add(new object?[] { o.CageNumber, o.CageTypeName, o.DivisionName, o.BestLocation, o.FillStation, o.WeighStation, o.FillCount, o.FillCapacity, o.CageWeight, o.GrossWeight, o.NetWeight,
                o.FillTimeStart?.DateTime, o.FillTimeEnd?.DateTime, o.LoadedTime?.DateTime, o.WeighedTime?.DateTime, o.StoredTime?.DateTime, o.PackTime?.DateTime, o.ScanCount });
        try
        {
            var filler = new Dorrafen.Report.OfficeOpenXml.Fillers.ExcelEnumerableFiller();
            // Names the file from the period start, as in Tracking_yyyy-MM-dd.xlsx, inside the
            // configured output folder.
            string file = Dorrafen.Report.Wpf.WpfReportingService.PrepareOutputFilePath($"Tracking_{PeriodVM.FromDate:yyyy-MM-dd}.xlsx", farmApp.OutputFolder);
            bool isOk;
            // FileMode.Create overwrites an earlier export of the same period; the using block
            // closes the stream before the shell opens the file.
            using (var output = new System.IO.FileStream(file, System.IO.FileMode.Create))
                isOk = await filler.FillAsync(null, new Dictionary<string, object> { { "rows", rows } }, output);
            if (isOk)
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            Message = "ERROR!! " + ex.Message;
        }
    }

    private bool CanExecuteExport()
    {
        return true;
    }

    public async Task RunQuery(DateTime workDate)
    {
        // Sets the picker to a single day, then runs the query directly with a one-day window; a
        // work date at 00:00 gives the range 00:00 to 00:00 of the next day.
        this.workDate = workDate;
        PeriodVM.SetPeriod(workDate, workDate);
        onPeriodChanged((workDate, workDate.AddDays(1)));
    }

    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();
    }

    /// <summary>
    /// Cancel and Close have no can-execute check, so they are not refreshed here.
    /// </summary>
    private void raise()
    {
        ExportCommand!.RaiseCanExecuteChanged();
        AddCommand!.RaiseCanExecuteChanged();
        SaveAddCommand!.RaiseCanExecuteChanged();
        RaisePropertyChanged(nameof(IsWorking));
    }

    private async Task loadLists()
    {
        // Reference lists are loaded once; later queries reuse them unless the cage query failed.
        if (cageDtos is null || CageTypes is null)
        {
            Message = "Initialising...";
            try
            {
                // The four queries start together and are awaited as one; if any throws, WhenAll
                // rethrows and control passes to the catch below.
                var tc = cageQuery.GetCagesAsync();
                var tl = locationQuery.GetAllAsync();
                var td = divisionQuery.GetAllAsync();
                var tt = tdefQuery.GetAllAsync();
                await Task.WhenAll(tc, tl, td, tt);

                var rm = await tc;
                if (rm.Success)
                {
                    cageDtos = new(rm.Result.Cages ?? Array.Empty<CageDto>());
                    CageTypes.Clear();
                    var ctypes = new ObservableCollection<CageType>(
                        rm.Result.CageTypes ?? Array.Empty<CageType>()
                    );
                    foreach (var ct in ctypes)
                        CageTypes.Add(ct);
                    // Replaces the constructor's default with the first cage type's container
                    // name, or "Cage" when no types come back.
                    ContainerName = ctypes.FirstOrDefault()?.ContainerName ?? "Cage";
                }
                else
                {
                    Message = rm.Message;
                }
                locations = await tl;
                divisions = await td;
                trayDefinitions = await tt;

                // Built only after all lists are loaded, because the editor takes them in its
                // constructor; if a query throws, NewCageScan stays null, Add does nothing and
                // Cancel would fail on it.
                NewCageScan = new CageScanEditVM(CageTypes, locations, divisions, trayDefinitions);
                RaisePropertyChanged(nameof(NewCageScan));
            }
            catch (Exception ex)
            {
                Message = "ERROR!! " + ex.Message;
                // runQuery sets "Loading..." right after this returns, so the delay keeps the
                // error on screen for five seconds before it is replaced.
                await Task.Delay(5000);
            }
        }
    }

    /// <summary>
    /// Guards the check-and-set of periodVM.IsWorking in runQuery.
    /// </summary>
    object lockObj = new();

    async void onPeriodChanged((DateTime start, DateTime end) period)
    {
        // New weigh scans are dated at the period start.
        workDate = period.start;
        startTime = period.start;
        endTime = period.end;
        await runQuery(startTime, endTime);
    }

    private async Task runQuery(DateTime startTime, DateTime endTime)
    {
        // A quick check outside the lock, repeated inside it so that two calls at once cannot both
        // start. A period change during a running query is dropped, not queued.
        if (periodVM.IsWorking)
            return;
        lock (lockObj)
        {
            if (periodVM.IsWorking)
                return;
            periodVM.IsWorking = true;
            IsAdding = false;
        }
        raise();
        await loadLists();

        Message = "Loading...";
        // Cleared before the fetch, so a failed or throwing fetch leaves the lists empty.
        Orbits.Clear();
        OrbitScans.Clear();
        try
        {
            var rm = await cageQuery.GetScansAsync(startTime, endTime);
            if (rm.Success)
            {
                // CageOrbit.FromScans builds the orbits from the raw scans and the loaded cage
                // types.
                var orbits = CageOrbit.FromScans(rm.Result.GetScans(), CageTypes);
                foreach (var o in orbits)
                {
                    Orbits.Add(o);
                }
                TrayContainerName = Orbits.FirstOrDefault()?.TrayContainerName ?? "Tray";
                // Counts orbits, not scans. Missing weights and fills count as zero: net weights
                // 120, null and 80 give TotalKilos 200.
                TotalCount = Orbits.Count();
                TotalKilos = Orbits.Sum(a => a.NetWeight ?? 0);
                TotalTrays = Orbits.Sum(a => a.FillCount ?? 0);
            }

            // Clears "Loading..." once the fetch has returned without throwing.
            Message = null;
        }
        catch (Exception ex)
        {
            Message = "ERROR!! " + ex.Message;
        }
        // Reached after success and after a caught error, so later period changes can run again.
        periodVM.IsWorking = false;
        raise();
    }
}
