/*
 * Lets a user correct the tray lines of an already packed pallet and publish the result as a
 * PalletFixedEvent. FixThisPallet clears the form, loads the lookup lists, then copies the
 * pallet's header and trays into Trays. The user builds a candidate line from the selected punnet
 * type and cultivar and the New* text fields. AddTrayLineCommand either appends that line or
 * raises TrayLineExistsWarning and keeps it in proposedTrayLine until the add-to, replace or
 * cancel command settles it. Save and cancel report through the Fixed and Done streams.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Data;
using Prism.Commands;
using Yummy.App;
using GalviVan.UI;
using Yummy.List;
using Yummy.Packing;
using Yummy.Types;

namespace ZensaRix.Shed;

/// <summary>
/// Editing a line moves it out of Trays into the input fields, and its Guid, Id and price wait in
/// newGuid, newId and newPrice so the re-added line keeps them.
/// </summary>
public class PalletFixViewModel : NavigationViewModelBase
{
    #region Private 
    /// <summary>
    /// Gets one event for each save that goes through, exposed read-only as Fixed.
    /// </summary>
    private readonly Subject<PalletFixedEvent> fixedSubject = new();
    /// <summary>
    /// Gets true after a save and false after a cancel, exposed as Done.
    /// </summary>
    private readonly Subject<bool> doneSubject = new();
    private readonly IMessageStream messageStream;
    private readonly IPunnetTypeQuery punnetQuery;
    private readonly ICultivarQuery cultivarQuery;
    private readonly IFruitGradeQuery gradeQuery;
    private readonly IFruitSizeQuery sizeQuery;
    private readonly ICustomerQuery customerQuery;
    private readonly IPalletQuery palletQuery;
    private readonly FarmAppSettings farmApp;
    private readonly ObservableCollection<PunnetType> punnetTypeList;
    private readonly ObservableCollection<Cultivar> cultivarList;
    private readonly ObservableCollection<FruitGrade> gradeList;
    private readonly ObservableCollection<FruitSize> sizeList;
    private readonly ObservableCollection<Customer> customerList;
    /// <summary>
    /// Set only by FixThisPallet, and save reads its PalletGuid and SaleGuid, so FixThisPallet must
    /// run before a save.
    /// </summary>
    private Pallet? originalPallet;
    /// <summary>
    /// Holds the last candidate from ExecuteAddTrayLine, and the add-to-existing and replace
    /// commands use it to find and update the matching line.
    /// </summary>
    private PalletTrayViewModel proposedTrayLine = null!;
    /// <summary>
    /// Non-null while a line taken out by edit has not been added back, and save and edit refuse to
    /// run then. readInputTray reuses it so the line keeps its Guid.
    /// </summary>
    private Guid? newGuid;
    private int? newId;
    private string? newTrays;
    private string? newInnerCount;
    private string? newGrade;
    private string? newSize;
    private decimal? newPrice;
    private string? message;
    #endregion

    /// <summary>
    /// Design-time constructor that fills sample data only, leaving services, lookup lists and
    /// commands unset.
    /// </summary>
    public PalletFixViewModel() // DESIGN
    {
        int count = 15;
        DisplayNumber = "130845";
        PackedAt = DateTimeOffset.Now;
        PackedDate = DateTime.Today;
        EstimatedDeliveryDate = DateTime.Now; 
        Trays = [];
        Trays.Add(new() { CultivarDescription = "Splendor", TrayCount = 36, PunnetTypeDescription = "250g (15)", InnerCount = count, Size = "XL", Grade = "Firsts" });
        Trays.Add(new() { CultivarDescription = "Splendor", TrayCount = 18, PunnetTypeDescription = "250g (15)", InnerCount = count, Size = "XXL", Grade = "Firsts" });
        Trays.Add(new() { CultivarDescription = "Fortuna", TrayCount = 78, PunnetTypeDescription = "250g (15)", InnerCount = count, Size = "XXL", Grade = "Firsts" });
        TrayLineExistsWarning = true;
    }

    public PalletFixViewModel(
        IMessageStream messageStream,
        IPunnetTypeQuery punnetQuery,
        ICultivarQuery cultivarQuery,
        IFruitGradeQuery gradeQuery ,
        IFruitSizeQuery sizeQuery,
        ICustomerQuery customerQuery,
        FarmAppSettings farmApp,
        IPalletQuery palletQuery
        )
    {
        this.messageStream = messageStream;
        this.punnetQuery = punnetQuery;
        this.cultivarQuery = cultivarQuery;
        this.gradeQuery = gradeQuery;
        this.sizeQuery = sizeQuery;
        this.customerQuery = customerQuery;
        this.palletQuery = palletQuery;
        this.farmApp = farmApp;
        // Defaults to the signed-in user, and FixThisPallet overwrites it with the pallet's
        // creator.
        Creator = farmApp.YummyUser.Username;
        punnetTypeList = [];
        cultivarList = [];
        gradeList = [];
        sizeList = [];
        customerList = [];
        // The views wrap the backing collections, so LoadLists fills them in place, and each
        // view's current item is the user's selection.
        PunnetTypes = new ListCollectionView(punnetTypeList);
        Cultivars = new ListCollectionView(cultivarList);
        FruitGrades = new ListCollectionView(gradeList);
        FruitSizes = new ListCollectionView(sizeList);
        Customers = new ListCollectionView(customerList);
        // A punnet type change resets the inner count, and either change re-checks whether a line
        // can be added.
        PunnetTypes.CurrentChanged += PunnetTypes_CurrentChanged;
        Cultivars.CurrentChanged += Cultivars_CurrentChanged;
        Trays = [];
        TrayLineExistsWarning = false;
        // Only add and save have CanExecute checks, and the other commands always run.
        AddTrayLineCommand = new DelegateCommand(ExecuteAddTrayLine, CanAddTrayLine);
        AddToExistingLineCommand = new DelegateCommand(ExecuteAddToExistingLine);
        ReplaceExistingLineCommand = new DelegateCommand(ExecuteReplaceExistingLine);
        CancelAddLineCommand = new DelegateCommand(ExecuteCancelAddLine);
        DeleteTrayLineCommand = new DelegateCommand<PalletTrayViewModel>(ExecuteDeleteTrayLine);
        CancelPalletCommand = new DelegateCommand(ExecuteCancelPallet);
        SavePalletCommand = new DelegateCommand(ExecuteSavePallet, CanSavePallet);
        EditLineCommand = new DelegateCommand<PalletTrayViewModel>(ExecuteEditLine);
    }

    #region Properties
    public DateTime PackedDate { get; set; }
    public DateTimeOffset PackedAt { get; set; }
    public string Creator { get; set; }
    public string DisplayNumber { get; set; }
    public DateTime EstimatedDeliveryDate { get; set; }
    public ObservableCollection<PalletTrayViewModel> Trays { get; private set; }
    /// <summary>
    /// Missing counts add 0, so the design sample gives 36 + 18 + 78 = 132. Trays changes don't
    /// notify this, and raise() does it.
    /// </summary>
    public int TrayCount => Trays.Sum(a => a.TrayCount ?? 0);
    public ListCollectionView Customers { get; private set; }
    public ListCollectionView PunnetTypes { get; private set; }
    public ListCollectionView Cultivars { get; private set; }
    public ListCollectionView FruitGrades { get; private set; }
    public ListCollectionView FruitSizes { get; private set; }
    /// <summary>
    /// Each of the four New* setters re-checks AddTrayLineCommand but raises no PropertyChanged,
    /// and raise() sends those.
    /// </summary>
    public String? NewTrays
    {
        get => newTrays;
        set
        {
            newTrays = value;
            checkNewLineAccepted();
        }
    }
    public String? NewInnerCount
    {
        get => newInnerCount;
        set
        {
            newInnerCount = value;
            checkNewLineAccepted();
        }
    }
    public String? NewGrade
    {
        get => newGrade;
        set
        {
            newGrade = value;
            checkNewLineAccepted();
        }
    }
    public String? NewSize
    {
        get => newSize;
        set
        {
            newSize = value;
            checkNewLineAccepted();
        }
    }
    /// <summary>
    /// Set when a candidate matches a line already in Trays, and cleared by a normal add,
    /// clearInput and Clear.
    /// </summary>
    public bool TrayLineExistsWarning { get; private set; }

    public string? Message
    {
        get => message;
        set
        {
            message = value;
            OnPropertyChanged(nameof(Message));
            OnPropertyChanged(nameof(GotMessage));
        }
    }
    /// <summary>
    /// Derived from message, so the Message setter notifies it too.
    /// </summary>
    public bool GotMessage => message != null;
    public IObservable<PalletFixedEvent> Fixed => fixedSubject.AsObservable();
    public IObservable<bool> Done => doneSubject.AsObservable();
    #endregion

    #region Commands
    public DelegateCommand AddTrayLineCommand { get; private set; }
    public DelegateCommand AddToExistingLineCommand { get; private set; }
    public DelegateCommand ReplaceExistingLineCommand { get; private set; }
    public DelegateCommand CancelAddLineCommand { get; private set; }
    public DelegateCommand<PalletTrayViewModel> DeleteTrayLineCommand { get; private set; }
    public DelegateCommand SavePalletCommand { get; private set; }
    public DelegateCommand CancelPalletCommand { get; private set; }
    public DelegateCommand<PalletTrayViewModel> EditLineCommand { get; private set; }
    #endregion

    #region Command actions
    void ExecuteAddTrayLine()
    {
        var inputLine = readInputTray();
        if (inputLine == null) // shouldn't occur because we know the command can't execute in that situation
            return;
        proposedTrayLine = inputLine!;
        // A match needs the same cultivar, punnet type and inner count and the same grade and size
        // ignoring case. Tray count is not compared.
        if (this.trayLineExists(proposedTrayLine, Trays))
            TrayLineExistsWarning = true;
        else
        {
            Trays.Add(proposedTrayLine);
            TrayLineExistsWarning = false;
            // Going through the setters re-checks CanExecute, and empty fields turn the command
            // off until new input comes.
            NewTrays = "";
            NewInnerCount = "";
            NewSize = "";
            NewGrade = "";
            // Dropping the edit identity gives the next line a fresh Guid and lets save run again.
            newGuid = null;
            newId = null;
            newPrice = null;
        }
        raise();
    }
    /// <summary>
    /// Builds a throwaway line only to test it, so readInputTray's rules decide whether the button
    /// is on.
    /// </summary>
    bool CanAddTrayLine()
    {
        var inputTray = readInputTray();
        return inputTray != null;
    }
    void ExecuteAddToExistingLine()
    {
        var existingLine = existingTrayLine(proposedTrayLine, Trays);
        // Existing 36 trays plus proposed 18 gives 54. The proposed count is always set because
        // readInputTray fills TrayCount.
        int newTrays = existingLine.TrayCount!.Value + proposedTrayLine.TrayCount!.Value;
        existingLine.TrayCount = newTrays;
        // The proposed line, with any Guid from an edit, is dropped, and the existing line keeps
        // its own identity.
        clearInput();
    }
    void ExecuteReplaceExistingLine()
    {
        var existingLine = existingTrayLine(proposedTrayLine, Trays);
        // Existing 36 and proposed 18 gives 18, so the proposed count wins outright.
        existingLine.TrayCount = proposedTrayLine.TrayCount;
        clearInput();
    }
    void ExecuteCancelAddLine()
    {
        // Drops the held proposal, while the punnet type and cultivar choices stay selected.
        clearInput();
    }
    void ExecuteDeleteTrayLine(PalletTrayViewModel tray)
    {
        // raise() refreshes TrayCount and the save button after the removal.
        Trays.Remove(tray);
        raise();
    }
    async void ExecuteSavePallet()
    {
        if (newGuid != null)
        {
            // The message shows for two seconds and then clears, and the save is dropped, not
            // retried.
            Message = "You'd better add the current line first.";
            await Task.Delay(2000);
            Message = null;
            return;
        }
        // Needs FixThisPallet to have set originalPallet.
        var palletGuid = originalPallet!.PalletGuid;
        DateTimeOffset? packedAt = null;
        // A packed time is sent only when the date was changed, with the original offset. The time
        // is PackedDate's own, which is midnight when it came from .Date.
        if (PackedDate != PackedAt.Date)
            packedAt = new DateTimeOffset(PackedDate, PackedAt.Offset);
        string? displayNumber = "";
        // Each line view model turns itself back into a pallet tray.
        var trays = Trays.Select(a => a.ToPalletTray()).ToArray();
        var saleGuid = originalPallet.SaleGuid;
        // The event gets its own new Guid, apart from the pallet's.
        PalletFixedEvent palletFixed = new(Guid.NewGuid(), palletGuid, saleGuid, trays, displayNumber, packedAt);
        // Fixed is raised before Done, so subscribers get the event before the close signal.
        fixedSubject.OnNext(palletFixed);
        doneSubject.OnNext(true);
    }
    bool CanSavePallet()
    {
        // A pallet needs at least one line to be saved.
        return Trays.Count > 0;
    }
    void ExecuteCancelPallet()
    {
        // false tells subscribers the form closed without a fix.
        doneSubject.OnNext(false);
    }
    /// <summary>
    /// Only one line can sit in the input fields, so a second edit is refused while newGuid is set.
    /// </summary>
    async void ExecuteEditLine(PalletTrayViewModel tray)
    {
        if (newGuid != null)
        {
            Message = "You'd better add the current line first.";
            await Task.Delay(2000);
            Message = null;
            return;
        }

        Trays.Remove(tray);
        // Kept so the re-added line replaces this one with the same identity.
        newGuid = tray.Guid;
        newId = tray.Id;
        NewGrade = tray.Grade;
        NewSize = tray.Size;
        // A count of 36 becomes "36", and a null count becomes "", which readInputTray rejects
        // until the user types one.
        NewTrays = tray.TrayCount.ToString();
        newPrice = tray.TrayPrice;
        // When no list item matches, MoveCurrentTo(null) clears the selection, and adding stays
        // off until the user picks one.
        var punnetType = punnetTypeList.FirstOrDefault(a => a.PunnetTypeId == tray.PunnetTypeId);
        var cultivar = cultivarList.FirstOrDefault(a => tray.CultivarId != null && a.CultivarGuid == tray.CultivarId);
        // Moving the punnet type raises PunnetTypes_CurrentChanged, which sets NewInnerCount to
        // that type's default or to empty, so the line's own inner count is set after it.
        PunnetTypes.MoveCurrentTo(punnetType!);
        NewInnerCount = tray.InnerCount.ToString();
        Cultivars.MoveCurrentTo(cultivar!);
        Trays.Remove(tray);
        raise();
    }
    #endregion

    /// <summary>
    /// Clear, then load lists, then fill. The order matters because trays are mapped against the
    /// loaded lists.
    /// </summary>
    public async Task FixThisPallet(Pallet pallet)
    {
        Clear();
        await LoadLists();
        originalPallet = pallet;
        DisplayNumber = pallet.DisplayNumber;
        Creator = pallet.Creator.ToString();
        PackedAt = pallet.PackedAt;
        PackedDate = pallet.PackedAt.Date;
        EstimatedDeliveryDate = pallet.EstimatedDeliveryDate;
        // FromPalletTray gets punnetTypeList and cultivarList, so they have to be filled before
        // this point.
        foreach (var tray in pallet.Trays.Select(a => PalletTrayViewModel.FromPalletTray(pallet, a, punnetTypeList, cultivarList)))
            Trays.Add(tray);
        raise();
    }
    /// <summary>
    /// Fetches only when reload is true or the punnet type list is empty, so later calls reuse the
    /// lists already loaded.
    /// </summary>
    async Task LoadLists(bool reload = false)
    {
        if (reload || punnetTypeList.Count == 0)
        {
            punnetTypeList.Clear();
            cultivarList.Clear();
            gradeList.Clear();
            sizeList.Clear();
            customerList.Clear();
            // load and combine lists
            var t1 = punnetQuery.GetAllAsync();
            var t2 = cultivarQuery.GetAllAsync();
            var t3 = gradeQuery.GetAllAsync();
            var t4 = sizeQuery.GetAllAsync();
            var t5 = customerQuery.GetAllAsync();
            var t7 = palletQuery.GetTrayPresetsAsync();
            // The queries run at the same time, and the awaits below just collect results that are
            // already finished.
            await Task.WhenAll(t1, t2, t3, t4, t5, t7);
            var punnetTypes = await t1;
            var cultivars = await t2;
            var grades = await t3;
            var sizes = await t4;
            var customers = await t5;
            var presets = await t7;
            // Archived items are left out, and a null Archived counts as not archived.
            punnetTypes.OrderBy(a => a.DisplayOrder).Where(a => a.Archived != true).ToList().ForEach(a => punnetTypeList.Add(a));
            cultivars.OrderBy(a => a.Description).Where(a => a.Archived != true).ToList().ForEach(a => cultivarList.Add(a));
            grades.OrderBy(a => a.Order).ToList().ForEach(a => gradeList.Add(a));
            sizes.OrderBy(a => a.Order).ToList().ForEach(a => sizeList.Add(a));
            // Only active customers are listed, sorted by name.
            customers.OrderBy(a => a.Name).Where(a => a.IsActive).ToList().ForEach(a => customerList.Add(a));
        }
    }
    /// <summary>
    /// Resets the header, lines, input fields, selections and edit identity, then refreshes every
    /// binding through raise().
    /// </summary>
    public void Clear()
    {
        DisplayNumber = "";
        Creator = "";
        PackedAt = DateTimeOffset.Now;
        PackedDate = DateTime.Today;
        EstimatedDeliveryDate = DateTime.Today;
        Trays.Clear();
        NewTrays = "";
        NewInnerCount = "";
        // Clearing the punnet type fires PunnetTypes_CurrentChanged, which also empties
        // NewInnerCount.
        PunnetTypes.MoveCurrentTo(null);
        Cultivars.MoveCurrentTo(null);
        Customers.MoveCurrentTo(null);
        NewGrade = "";
        NewSize = "";
        NewInnerCount = "";
        newGuid = null;
        newId = null;
        newPrice = null;
        TrayLineExistsWarning = false;
        raise();
    }
    #region Event handlers
    void Cultivars_CurrentChanged(object? sender, EventArgs e)
    {
        var currentCultivar = Cultivars.CurrentItem as Cultivar;
        checkNewLineAccepted();
    }
    /// <summary>
    /// The inner count follows the chosen punnet type's DefaultTrayCount, or becomes empty when
    /// nothing is selected.
    /// </summary>
    void PunnetTypes_CurrentChanged(object? sender, EventArgs e)
    {
        var currentPunnetType = PunnetTypes.CurrentItem as PunnetType;
        if (currentPunnetType == null)
            NewInnerCount = "";
        else
            NewInnerCount = currentPunnetType.DefaultTrayCount.ToString();
        // Needed because the NewInnerCount setter raises no PropertyChanged itself.
        OnPropertyChanged(nameof(NewInnerCount));
        checkNewLineAccepted();
    }
    #endregion

    #region Private routines
    bool trayLineExists(PalletTrayViewModel line, IEnumerable<PalletTrayViewModel> trays)
    {
        var match = existingTrayLine(line, trays);
        return match != null;
    }
    /// <summary>
    /// Returns the first line with the same cultivar, punnet type, inner count and grade and size
    /// ignoring case, or null when none match. trayLineExists relies on that null.
    /// </summary>
    public PalletTrayViewModel existingTrayLine(PalletTrayViewModel line, IEnumerable<PalletTrayViewModel> trays)
    {
        var match = trays.FirstOrDefault(
            a => a.CultivarId == line.CultivarId
            && a.PunnetTypeId == line.PunnetTypeId
            && a.InnerCount == line.InnerCount
            && a.Grade?.ToLowerInvariant() == line.Grade?.ToLowerInvariant()
            && a.Size?.ToLowerInvariant() == line.Size?.ToLowerInvariant()
        );
        return match!;
    }
    /// <summary>
    /// Returns null unless a punnet type and cultivar are selected and NewTrays parses as an int.
    /// "12" gives 12 trays, and "", "  " or "12.5" give null.
    /// </summary>
    PalletTrayViewModel? readInputTray()
    {
        var punnetType = PunnetTypes.CurrentItem as PunnetType;
        var cultivar = Cultivars.CurrentItem as Cultivar;
        if (punnetType == null || cultivar == null)
            return null;
        if (String.IsNullOrWhiteSpace(NewTrays))
            return null;
        if (!int.TryParse(NewTrays, out int trays))
            return null;
        // An empty or unreadable inner count falls back to the punnet type's default.
        if (!decimal.TryParse(NewInnerCount, out decimal innerCount))
            innerCount = punnetType.DefaultTrayCount;
        PalletTrayViewModel line = new()
        {
            Guid = newGuid == null ? Guid.NewGuid() : (Guid)newGuid,
            Id = newId == null ? null : (int?)newId,
            PunnetTypeId = punnetType!.PunnetTypeId,
            PunnetTypeDescription = punnetType.Description,
            InnerCount = innerCount,
            CultivarId = cultivar!.CultivarGuid,
            CultivarDescription = cultivar.Description,
            Grade = NewGrade,
            Size = NewSize,
            TrayCount = trays,
            TrayPrice = newPrice == null ? null : newPrice
        };
        return line;
    }

    /// <summary>
    /// Only AddTrayLineCommand is re-checked here, and the save button is refreshed through
    /// raise().
    /// </summary>
    void checkNewLineAccepted()
    {
        AddTrayLineCommand.RaiseCanExecuteChanged();
    }
    /// <summary>
    /// Writes the backing fields directly, so the setters' CanExecute re-check is skipped, and
    /// raise() then refreshes the bindings.
    /// </summary>
    void clearInput()
    {
        newTrays = "";
        newInnerCount = "";
        newGrade = "";
        newSize = "";
        newGuid = null;
        newId = null;
        newPrice = null;
        TrayLineExistsWarning = false;
        raise();
    }
    /// <summary>
    /// Notifies every header and input property, plus TrayCount, and re-checks the save command, so
    /// views stay in step after bulk changes.
    /// </summary>
    void raise()
    { 
        OnPropertyChanged(nameof(TrayLineExistsWarning));
        OnPropertyChanged(nameof(DisplayNumber));
        OnPropertyChanged(nameof(Creator));
        OnPropertyChanged(nameof(PackedAt));
        OnPropertyChanged(nameof(PackedDate));
        OnPropertyChanged(nameof(EstimatedDeliveryDate));
        OnPropertyChanged(nameof(NewTrays));
        OnPropertyChanged(nameof(NewGrade));
        OnPropertyChanged(nameof(NewSize));
        OnPropertyChanged(nameof(NewInnerCount));
        OnPropertyChanged(nameof(TrayCount));
        SavePalletCommand.RaiseCanExecuteChanged();
    }
    #endregion
}
