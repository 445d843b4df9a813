/*
 * Loads yesterday's pick-tray checks for the farm's organisation, lists them newest first, counts
 * them by assigned class and fetches the photo of whichever tray becomes current. Navigating here
 * calls RunQuery, which uses the queryRun counter to drop results from runs that a newer run has
 * overtaken. Changing the current tray cancels the previous photo request through the shared
 * cancel field, and only the request still stored there may publish its bitmap. A separate command
 * gathers the previous seven days of checks into a CSV file and opens it.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using selvalia;
using selvalia.PickTrays;
using Prism.Commands;
using GalviVan.UI;
using Yummy.App;

namespace ZensaRix.Quality;

public class QualityViewModel : NavigationViewModelBase
{
    private readonly IAppConfig appConfig;
    private readonly FarmAppSettings farmApp;

    private readonly QualityWebQuery qualityQuery;

    public QualityViewModel()
    {
    }

    public QualityViewModel(IAppConfig appConfig,
                            FarmAppSettings farmApp,
                            QualityWebQuery qualityQuery)
    {
        this.appConfig = appConfig;
        this.farmApp = farmApp;
        this.qualityQuery = qualityQuery;

        ExportWeeklyReportCommand = 
                    new DelegateCommand(ExecuteExportWeekly, CanExecuteExport);

        // pickTrays holds the data, and PickTrays wraps it to track the current item;
        // CurrentChanged on that view is what starts each photo load.
        pickTrays = new ObservableCollection<PickTrayCheck>();
        PickTrays = new ListCollectionView(pickTrays);
        PickTrays.CurrentChanged += PickTrays_CurrentChanged;
    }


    /// <summary>
    /// These counts are null only until updateStats first runs. After that they hold whole numbers,
    /// which are zero while the list is empty.
    /// </summary>
    public int? ErrorCount { get; private set; }
    public int? UnknownCount { get; private set; }
    public int? PassCount { get; private set; }
    public int? UnderripeCount { get; private set; }

    public ListCollectionView PickTrays { get; private set; }
    ObservableCollection<PickTrayCheck> pickTrays;

    bool isWorking;
    public bool IsWorking
    {
        get => isWorking;
        set {
            isWorking = value;
            RaisePropertyChanged("IsWorking");
        }
    }

    string? message;
    public string? Message
    {
        get => message;
        set {
            message = value;
            RaisePropertyChanged("Message");
        }
    }

    System.Windows.Media.Imaging.BitmapImage? selectedPhoto;
    public System.Windows.Media.Imaging.BitmapImage? SelectedPhoto {
        get => selectedPhoto;
        set {
            selectedPhoto = value;
            RaisePropertyChanged("SelectedPhoto");
        }
    }


    public DelegateCommand ExportWeeklyReportCommand { get; private set; }

    /// <summary>
    /// Writes the checks of the seven days before today, one line per tray, to a CSV in the output
    /// folder (the report engine's CSV filler) and opens it.
    /// </summary>
    private async void ExecuteExportWeekly()
    {
        IsWorking = true;
        Message = "making weekly report...";
        try {
            // The first row is the header, and its column order must match the values added for
            // each check below.
            var rows = new System.Collections.Generic.List<object?[]> { new object?[] { "TakenAt", "Class", "Division", "Cultivar", "Location", "Block", "EmployeeId", "Container" } };
            // Days run from seven back to one, so today is excluded. Each day is queried on its
            // own and sorted ascending, which keeps the file in order from oldest to newest. If
            // today is day 10, the queries cover days 3 through 9.
            for (int d = 7; d >= 1; d--) {
                var checks = await qualityQuery.GetPickTrayChecks(farmApp.Org.Code, DateTime.Today.AddDays(-d));
                // A null result for a day adds no rows and does not fail the report.
                foreach (var c in (checks ?? []).OrderBy(a => a.TakenAt)) {
                    rows.Add(new object?[] { c.TakenAt.LocalDateTime, c.ClassAssigned, c.Division, c.Cultivar, c.Location, c.Block, c.EmployeeId, c.Container });
                }
            }
            // The file name carries the first day covered, which is seven days before today.
            var file = Yummy.Reporter.FileTool.PrepareOutputFilePath(
                $"{farmApp.Org.Code}_quality_week_{DateTime.Today.AddDays(-7):yyyy-MM-dd}.csv", farmApp.OutputFolder);
            bool written;
            // FileMode.Create overwrites an existing report of the same name. The using block
            // closes the stream before the file is opened.
            using (var output = new System.IO.FileStream(file, System.IO.FileMode.Create)) {
                written = await new Dorrafen.Report.Fillers.CsvFiller().FillAsync(null, new System.Collections.Generic.Dictionary<string, object> { ["rows"] = rows }, output);
            }
            if (!written) {
                Message = "error making weekly report";
            }
            else {
                Message = "Saved to " + file;
                // UseShellExecute hands the path to the shell, so the CSV opens in whatever
                // application is registered for it.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file) { UseShellExecute = true });
            }
        }
        catch (Exception ex) {
            Message = "error making weekly report: " + ex.Message;
        }
        // This is reached after both success and a caught exception, so the busy flag is always
        // cleared.
        IsWorking = false;
    }

    private bool CanExecuteExport()
    {
        return true;
    }

    public override async void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        RunQuery();
    }

    int queryRun;

    private async void RunQuery()
    {
        // The incremented counter is captured here and checked again after the query returns, so
        // only the newest run fills the list.
        var run = ++queryRun;
        pickTrays.Clear();
        IsWorking = true;
        // The stats are recalculated on the emptied list, so the counts show zero while loading.
        updateStats();
        raise();
        await loadLists();
        try {
            var checks = await qualityQuery.GetPickTrayChecks(farmApp.Org.Code,
                                               DateTime.Today.AddDays(-1));
            // A newer RunQuery started during the await owns the list now. This run exits without
            // touching IsWorking and leaves that to the newer run.
            if (run != queryRun) {
                return;
            }
            if (checks != null) {
                foreach (var a
                          in checks.OrderByDescending(a => a.TakenAt)) {
                    pickTrays.Add(a);
                }
            }
            else {
                Message = "error loading records";
            }
        }
        catch (System.Exception ex) {
            Message = "error loading records: " + ex.Message;
        }
        // The stats are recalculated even after a failure, so the counts always match the listed
        // trays.
        updateStats();
        IsWorking = false;
        raise();
    }

    private async Task loadLists()
    {
    }

    private int? readPreference()
    {
        return appConfig.GetInt32("agronomySelectedLocation" 
                                    + farmApp.Org.Code);
    }

    private void savePreferences(int? setting)
    {
    }

    CancellationTokenSource? cancel;

    private void updateStats()
    {
        // Matching ignores case through ToLower. Trays whose class is none of these four values
        // are not counted anywhere.
        ErrorCount = pickTrays.Count(a => a.ClassAssigned.ToLower() == "error");
        UnknownCount = pickTrays.Count(a => a.ClassAssigned.ToLower() == "unknown");
        PassCount = pickTrays.Count(a => a.ClassAssigned.ToLower() == "pass");
        UnderripeCount = pickTrays.Count(a => a.ClassAssigned.ToLower() == "underripe");
        RaisePropertyChanged("ErrorCount");
        RaisePropertyChanged("UnknownCount");
        RaisePropertyChanged("PassCount");
        RaisePropertyChanged("UnderripeCount");

    }

    private void raise()
    {
        ExportWeeklyReportCommand.RaiseCanExecuteChanged();
    }

    private async void PickTrays_CurrentChanged(object? sender, EventArgs e)
    {
        // Any outstanding photo request is cancelled before the new selection is checked, even if
        // nothing is now selected.
        if (cancel != null) {
            cancel.Cancel();
        }
        // With no current tray, the handler returns and the previously shown photo stays in place.
        if (PickTrays.CurrentItem is not PickTrayCheck cur) {
            return;
        }
        // The property is cleared before the old bitmap's StreamSource is disposed, so the binding
        // releases the image first.
        if (SelectedPhoto != null) {
            var stream = SelectedPhoto.StreamSource;
            SelectedPhoto = null;
            stream.Dispose();
        }
        Message = "loading photo...";
        var cts = new CancellationTokenSource();
        // Each request gets its own token source. Storing it in cancel lets the next selection
        // cancel it and lets this handler later tell whether it is still the latest.
        cancel = cts;
        byte[]? photobytes = null;
        bool failed = false;
        try {
            photobytes = await qualityQuery.GetTrayPhoto(farmApp.Org.Code,
                                                         cur.PhotoUrl,
                                                         cts.Token);
        }
        catch (Exception ex) {
            Message = "error loading photo";
            failed = true;
        }
        // If another selection replaced cancel during the await, this result is stale and is
        // dropped.
        if (cancel != cts) {
            return;
        }
        cancel = null;
        if (photobytes != null) {
            var bitmap = Utils.ImageTool.MakeBitmap(photobytes, null, null);
            // Freezing makes the bitmap read-only, so bindings can use it without thread affinity.
            bitmap.Freeze();
            SelectedPhoto = bitmap;
        }
        // After a failure the error message is kept instead of being cleared.
        if (!failed) {
            Message = null;
        }
    }

}
