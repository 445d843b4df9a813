/*
 * A view model for a screen that builds one pallet from tray lines and then publishes it.
 * BuildANewPallet has to run first: it stores the central number, resets the form and loads the
 * lookup lists. The user picks a punnet type, cultivar, grade, size and tray count, and
 * AddTrayLineCommand turns these into a line. A line whose key matches an existing line is held in
 * proposedTrayLine and raises TrayLineExistsWarning until the user adds to the existing line,
 * replaces its count, or cancels. Saving pushes a PalletPackedEvent through Packed and then true
 * through Done, while cancelling pushes only false through Done. Presets fill the inputs in one
 * step and are saved to the server through the message stream.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Windows.Data;
using Yummy.Packing;
using Yummy.List;
using GalviVan.UI;
using Yummy.Types;
using System.Collections.ObjectModel;
using Yummy.App;
using System.Threading.Tasks;

namespace ZensaRix.Shed;

public class PalletBuildViewModel : NavigationViewModelBase
{
    /// <summary>
    /// Subscribers to Packed get one event for each call to ExecuteSavePallet, sent just before
    /// Done.
    /// </summary>
    private readonly Subject<PalletPackedEvent> packedSubject = new Subject<PalletPackedEvent>();
    /// <summary>
    /// Carries the result of the screen: true after a save and false after a cancel.
    /// </summary>
    private readonly Subject<bool> doneSubject = new Subject<bool>();
    private readonly IMessageStream messageStream;
    private readonly IPunnetTypeQuery punnetQuery;
    private readonly ICultivarQuery cultivarQuery;
    private readonly IFruitGradeQuery gradeQuery;
    private readonly IFruitSizeQuery sizeQuery;
    private readonly ICustomerQuery customerQuery;
    private readonly IPalletQuery palletQuery;
    private readonly FarmAppSettings farmApp;

    /// <summary>
    /// These backing lists are readonly and are only cleared and refilled by LoadLists, so the
    /// ListCollectionViews built over them stay bound to the same instances.
    /// </summary>
    private readonly ObservableCollection<PunnetType> punnetTypeList;
    private readonly ObservableCollection<Cultivar> cultivarList;
    private readonly ObservableCollection<FruitGrade> gradeList;
    private readonly ObservableCollection<FruitSize> sizeList;
    private readonly ObservableCollection<Customer> customerList;
    /// <summary>
    /// LoadLists replaces this list as a whole instead of refilling it, and then raises Presets. It
    /// stays null until the first load finishes.
    /// </summary>
    private ObservableCollection<PalletTrayPreset> presetList;

    /// <summary>
    /// Set by BuildANewPallet. When it is null, Clear shows "no number" and the saved event carries
    /// no central number.
    /// </summary>
    private int? newCentralPalletNumber;

    private string newTrays;
    private string newInnerCount;
    private string newGrade;
    private string newSize;
    /// <summary>
    /// Holds the last line read by ExecuteAddTrayLine. The add-to-existing and replace commands
    /// merge its count into the matching line, so they depend on a preceding add that found a
    /// duplicate.
    /// </summary>
    private PalletTrayViewModel proposedTrayLine;
    private int? customerId;
    private DateTime packedDate;
    private bool isSavingPreset;

    /// <summary>
    /// Fills fixed sample values with no services. The collection views, lists and commands are
    /// left unset, so only the displayed properties can be used.
    /// </summary>
    public PalletBuildViewModel()
    {
        int count = 15;

        DisplayNumber = "130845";
        PackedDate = DateTime.Now;
        EstimatedDeliveryDate = DateTime.Now;
        Trays = new ObservableCollection<PalletTrayViewModel>();
        IsCentrallyAcceptable = true;
        Trays.Add(new PalletTrayViewModel { CultivarDescription = "Splendor", TrayCount = 36, PunnetTypeDescription = "250g (15)", InnerCount = (decimal)count, Size = "XL", Grade = "Firsts" });
        Trays.Add(new PalletTrayViewModel { CultivarDescription = "Splendor", TrayCount = 18, PunnetTypeDescription = "250g (15)", InnerCount = (decimal)count, Size = "XXL", Grade = "Firsts" });
        Trays.Add(new PalletTrayViewModel { CultivarDescription = "Fortuna", TrayCount = 78, PunnetTypeDescription = "250g (15)", InnerCount = (decimal)count, Size = "XXL", Grade = "Firsts" });
        TrayLineExistsWarning = true;
    }

    public PalletBuildViewModel(IMessageStream messageStream, IPunnetTypeQuery punnetQuery, ICultivarQuery cultivarQuery, IFruitGradeQuery gradeQuery, IFruitSizeQuery sizeQuery, ICustomerQuery customerQuery, FarmAppSettings farmApp, IPalletQuery palletQuery)
    {
        this.messageStream = messageStream;
        this.punnetQuery = punnetQuery;
        this.cultivarQuery = cultivarQuery;
        this.gradeQuery = gradeQuery;
        this.sizeQuery = sizeQuery;
        this.customerQuery = customerQuery;
        this.palletQuery = palletQuery;
        this.farmApp = farmApp;

        // farmApp has to be non-null here, although Clear later tolerates a null farmApp.
        this.Creator = farmApp.YummyUser.Username;

        punnetTypeList = new ObservableCollection<PunnetType>();
        cultivarList = new ObservableCollection<Cultivar>();
        gradeList = new ObservableCollection<FruitGrade>();
        sizeList = new ObservableCollection<FruitSize>();
        customerList = new ObservableCollection<Customer>();

        // Each view tracks the current item selected in the bound control over its backing list,
        // and LoadLists can refill the lists without rebinding.
        PunnetTypes = new ListCollectionView(punnetTypeList);
        Cultivars = new ListCollectionView(cultivarList);
        FruitGrades = new ListCollectionView(gradeList);
        FruitSizes = new ListCollectionView(sizeList);
        Customers = new ListCollectionView(customerList);

        // Only these two selections are hooked because readInputTray requires both. A change of
        // punnet type also refills NewInnerCount from that type's default.
        PunnetTypes.CurrentChanged += PunnetTypes_CurrentChanged;
        Cultivars.CurrentChanged += Cultivars_CurrentChanged;

        Trays = new ObservableCollection<PalletTrayViewModel>();
        TrayLineExistsWarning = false;

        ExpectedTodayCommand = new DelegateCommand(ExecuteExpectedToday);
        ExpectedTomorrowCommand = new DelegateCommand(ExecuteExpectedTomorrow);
        // CanAddTrayLine runs readInputTray again, and checkNewLineAccepted asks for it to be
        // re-evaluated each time an input changes.
        AddTrayLineCommand = new DelegateCommand(ExecuteAddTrayLine, CanAddTrayLine);
        AddToExistingLineCommand = new DelegateCommand(ExecuteAddToExistingLine);
        ReplaceExistingLineCommand = new DelegateCommand(ExecuteReplaceExistingLine);
        CancelAddLineCommand = new DelegateCommand(ExecuteCancelAddLine);
        DeleteTrayLineCommand = new DelegateCommand<PalletTrayViewModel>(ExecuteDeleteTrayLine);
        CancelPalletCommand = new DelegateCommand(ExecuteCancelPallet);
        SavePalletCommand = new DelegateCommand(ExecuteSavePallet, CanSavePallet);
        PresetChosenCommand = new DelegateCommand<PalletTrayPreset>(ExecutePresetChosen);
        SavePresetCommand = new DelegateCommand(ExecuteSavePreset);
    }

    /// <summary>
    /// Setting the packed date also moves the estimated delivery date to the same value.
    /// ExpectedToday and ExpectedTomorrow override the delivery date afterwards.
    /// </summary>
    public DateTime PackedDate
    {
        get => packedDate; set
        {
            packedDate = value;
            OnPropertyChanged(nameof(PackedDate));
            EstimatedDeliveryDate = value;
            OnPropertyChanged(nameof(EstimatedDeliveryDate));
        }
    }

    public string Creator { get; set; }

    public string DisplayNumber { get; set; }

    /// <summary>
    /// It raises no notification of its own, so every writer calls OnPropertyChanged itself.
    /// </summary>
    public DateTime EstimatedDeliveryDate { get; set; }

    public ObservableCollection<PalletTrayViewModel> Trays { get; private set; }

    /// <summary>
    /// Lines with no count add zero, so counts of 36, 18 and null total 54. raise() notifies this
    /// property after changes.
    /// </summary>
    public int TrayCount => Trays.Sum(a => a.TrayCount.GetValueOrDefault(0));

    public ListCollectionView Customers { get; private set; }

    public bool IsCentrallyAcceptable { get; private set; }

    public ObservableCollection<PalletTrayPreset> Presets => presetList;

    public bool IsSavingPreset
    {
        get => isSavingPreset; private set
        {
            isSavingPreset = value;
            OnPropertyChanged(nameof(IsSavingPreset));
            OnPropertyChanged(nameof(SavePresetOpacity));
        }
    }

    /// <summary>
    /// Dims the save-preset control until the first press switches it into name entry.
    /// </summary>
    public double SavePresetOpacity => isSavingPreset ? 1.0 : 0.5;

    public string NewPresetName { get; set; }

    public ListCollectionView PunnetTypes { get; private set; }

    public ListCollectionView Cultivars { get; private set; }

    public ListCollectionView FruitGrades { get; private set; }

    public ListCollectionView FruitSizes { get; private set; }

    /// <summary>
    /// The four input setters store the text and re-query the add command, but they raise no
    /// PropertyChanged. raise() or explicit calls do that.
    /// </summary>
    public string NewTrays
    {
        get => newTrays;
        set
        {
            this.newTrays = value;
            checkNewLineAccepted();
        }
    }

    public string NewInnerCount
    {
        get => newInnerCount;
        set
        {
            this.newInnerCount = value;
            checkNewLineAccepted();
        }
    }

    public string NewGrade
    {
        get => newGrade; set
        {
            this.newGrade = value;
            checkNewLineAccepted();
        }
    }

    public string NewSize
    {
        get => newSize; set
        {
            this.newSize = value;
            checkNewLineAccepted();
        }
    }

    /// <summary>
    /// Set when the last add matched an existing line. clearInput resets it after an add-to,
    /// replace or cancel.
    /// </summary>
    public bool TrayLineExistsWarning { get; private set; }

    public bool NewLineNotCentrallyAcceptedWarning { get; private set; }

    /// <summary>
    /// AsObservable hides the subject, so subscribers cannot push events themselves.
    /// </summary>
    public IObservable<PalletPackedEvent> Packed => packedSubject.AsObservable();

    public IObservable<bool> Done => doneSubject.AsObservable();

    public DelegateCommand ExpectedTodayCommand { get; private set; }

    public DelegateCommand ExpectedTomorrowCommand { get; private set; }

    public DelegateCommand AddTrayLineCommand { get; private set; }

    public DelegateCommand AddToExistingLineCommand { get; private set; }

    public DelegateCommand ReplaceExistingLineCommand { get; private set; }

    public DelegateCommand CancelAddLineCommand { get; private set; }

    public DelegateCommand<PalletTrayViewModel> DeleteTrayLineCommand { get; private set; }

    public DelegateCommand SavePalletCommand { get; private set; }

    public DelegateCommand CancelPalletCommand { get; private set; }

    public DelegateCommand<PalletTrayPreset> PresetChosenCommand { get; private set; }

    public DelegateCommand SavePresetCommand { get; private set; }

    private void ExecuteExpectedToday()
    {
        EstimatedDeliveryDate = DateTime.Today;
        OnPropertyChanged(nameof(EstimatedDeliveryDate));
    }

    private void ExecuteExpectedTomorrow()
    {
        EstimatedDeliveryDate = DateTime.Today.AddDays(1);
        OnPropertyChanged(nameof(EstimatedDeliveryDate));
    }

    private void ExecuteAddTrayLine()
    {
        // Returns null when a selection is missing or the tray count is not an integer. In that
        // case nothing changes and no notification is raised.
        PalletTrayViewModel newTray = readInputTray();

        if (newTray == null)
            return;

        proposedTrayLine = newTray;

        // Lines match on cultivar, punnet type, inner count and case-insensitive grade and size,
        // and tray count is ignored. Adding 10 trays of a line that already holds 36 is therefore
        // treated as a duplicate.
        if (trayLineExists(proposedTrayLine, Trays))
        {
            TrayLineExistsWarning = true;
        }
        else
        {
            // Only grade, tray count, size and preset name are cleared below. Punnet type,
            // cultivar and inner count stay, so the next line of the same kind needs only a new
            // count.
            Trays.Add(proposedTrayLine);
            TrayLineExistsWarning = false;
            NewGrade = "";
            NewTrays = "";
            NewSize = "";
            NewPresetName = "";
        }

        // Needed because the input setters don't notify. It also refreshes TrayCount and the save
        // command's enabled state.
        raise();
    }

    private bool CanAddTrayLine()
    {
        // Using the same parse as ExecuteAddTrayLine keeps the button enabled exactly when an add
        // would produce a line.
        PalletTrayViewModel newTray = readInputTray();

        if (newTray == null)
            return false;

        return true;
    }

    private void ExecuteAddToExistingLine()
    {
        // Looks the line up again by the proposed line's key. The proposed line itself is never
        // added to Trays on this path.
        var current = existingTrayLine(proposedTrayLine, Trays);
        // Lines added through readInputTray always carry a count. For example, an existing 36 plus
        // a proposed 10 gives 46.
        int newCount = current.TrayCount.Value + proposedTrayLine.TrayCount.Value;
        current.TrayCount = newCount;
        // clearInput also runs raise(), which refreshes TrayCount after the merge. The punnet type
        // and cultivar selections stay.
        clearInput();
    }

    private void ExecuteReplaceExistingLine()
    {
        var current = existingTrayLine(proposedTrayLine, Trays);
        // Overwrites instead of summing: an existing 36 with a proposed 10 becomes 10.
        current.TrayCount = proposedTrayLine.TrayCount;
        clearInput();
    }

    private void ExecuteCancelAddLine()
    {
        clearInput();
    }

    private void ExecuteDeleteTrayLine(PalletTrayViewModel tray)
    {
        // raise() updates TrayCount and disables the save command once the last line is gone.
        this.Trays.Remove(tray);
        raise();
    }

    private void ExecuteSavePallet()
    {
        // A second fresh Guid is created inline as the event's first argument, separate from this
        // one.
        Guid guid = Guid.NewGuid();
        // With no customer selected, customerId stays null in the event.
        Customer customer = (Customers.CurrentItem as Customer);

        customerId = customer?.CustomerId;

        var accepted = DateTimeOffset.Now;

        // PackedDate keeps its time part while accepted.Date is midnight. A packed date picked as
        // today's midnight keeps the current timestamp. Any other value, such as yesterday at
        // midnight, is used as is with the local offset.
        if (PackedDate != accepted.Date)
        {
            accepted = new DateTimeOffset(PackedDate, accepted.Offset);
        }

        var newEvent = new PalletPackedEvent(
            Guid.NewGuid(), guid, this.newCentralPalletNumber, accepted, EstimatedDeliveryDate, Trays.Select(a => a.ToPalletTray()).ToArray(), Creator, customerId);

        // Packed fires before Done(true), so a subscriber to both sees the pallet first.
        packedSubject.OnNext(newEvent);
        this.doneSubject.OnNext(true);
    }

    /// <summary>
    /// An empty pallet cannot be saved. raise() re-queries this after adds, deletes and clears.
    /// </summary>
    private bool CanSavePallet() => (Trays.Count > 0);

    private void ExecuteCancelPallet()
    {
        this.doneSubject.OnNext(false);
    }

    private void ExecutePresetChosen(PalletTrayPreset preset)
    {
        // Each lookup returns null when the preset names an item that is not in the loaded lists,
        // such as one filtered out as archived. Moving to null then clears that selection.
        var punnetType = punnetTypeList.FirstOrDefault(a => a.PunnetTypeId == preset.PunnetTypeId);
        // This move fires PunnetTypes_CurrentChanged, which resets NewInnerCount to the type's
        // default tray count.
        PunnetTypes.MoveCurrentTo(punnetType);

        var fruitSize = sizeList.FirstOrDefault(a => a.Description == preset.Size);
        FruitSizes.MoveCurrentTo(fruitSize);

        var fruitGrade = gradeList.FirstOrDefault(a => a.Description == preset.Grade);
        FruitGrades.MoveCurrentTo(fruitGrade);

        var cultivar = cultivarList.FirstOrDefault(a => a.CultivarGuid == preset.CultivarGuid);
        Cultivars.MoveCurrentTo(cultivar);

        // A preset without a quantity leaves the current NewTrays text as it is.
        if (preset.Quantity != null)
        {
            NewTrays = preset.Quantity.HasValue ? preset.Quantity.Value.ToString() : null;
        }

        // Raised explicitly because the NewTrays setter does not notify.
        RaisePropertyChanged(nameof(NewTrays));
    }

    /// <summary>
    /// The first press only opens name entry. A later press saves, but only when a name and a
    /// punnet type are set.
    /// </summary>
    private async void ExecuteSavePreset()
    {
        if (!IsSavingPreset)
        {
            IsSavingPreset = true;
            return;
        }

        // Save
        if (String.IsNullOrEmpty(NewPresetName))
            return;

        // The punnet type is the only required selection. Grade, size, cultivar and quantity may
        // be null in the preset.
        var punnetType = PunnetTypes.CurrentItem as PunnetType;

        if (punnetType == null)
            return;

        var fruitSize = FruitSizes.CurrentItem as FruitSize;

        var fruitGrade = FruitGrades.CurrentItem as FruitGrade;

        var cultivar = Cultivars.CurrentItem as Cultivar;

        int q;
        int? inputQuantity = null;

        // A count that is not numeric, such as "ten", saves the preset with no quantity.
        if (int.TryParse(NewTrays, out q))
            inputQuantity = q;

        var preset = new PalletTrayPreset(NewPresetName.ToString(), punnetType.PunnetTypeId, fruitGrade?.Description, fruitSize?.Description, cultivar?.CultivarGuid, inputQuantity);
        var saveCommand = new SaveATrayPresetCommand(Guid.NewGuid(), preset);

        // Add the new preset to the list
        var oldPreset = presetList.FirstOrDefault(a => a.PresetName == preset.PresetName);

        // Names are unique in the list. Saving under an existing name drops the old entry and
        // appends the new one at the end instead of in sorted order.
        if (oldPreset == null)
        {
            presetList.Add(preset);
        }
        else
        {
            presetList.Remove(oldPreset);
            presetList.Add(preset);
        }

        // The local list and the entry state are updated before the server call, so the preset
        // shows even while the send is pending. A failed send puts the list back and reopens the
        // entry.
        IsSavingPreset = false;

        //  Send to server
        var savedEvent = saveCommand.Accept();
        // If the send fails, the new entry is removed and any old one restored. Name entry then
        // reopens so the save can be retried.
        var result = await messageStream.SendAsync<TrayPresetSavedEvent>(savedEvent);
        if (!result.Success)
        {
            presetList.Remove(preset);
            if (oldPreset != null)
                presetList.Add(oldPreset);
            IsSavingPreset = true;
        }
    }

    public async Task BuildANewPallet(int newCentralNumber)
    {
        // The number is set before Clear so that DisplayNumber picks it up.
        this.newCentralPalletNumber = newCentralNumber;
        this.Clear();
        // Passing false means the lists load only once, and later pallets reuse them.
        await LoadLists(false);
    }

    private async Task LoadLists(bool reload = false)
    {
        // An empty punnet list acts as the "not loaded" marker. If the server returns no punnet
        // types, every call loads again.
        if (reload || punnetTypeList.Count == 0)
        {
            punnetTypeList.Clear();
            cultivarList.Clear();
            gradeList.Clear();
            sizeList.Clear();
            customerList.Clear();

            // All six queries start before anything is awaited, so they run concurrently. WhenAll
            // waits for every one, and the awaits that follow only unwrap completed results.
            var t1 = punnetQuery.GetAllAsync();
            var t2 = cultivarQuery.GetAllAsync();
            var t3 = gradeQuery.GetAllAsync();
            var t4 = sizeQuery.GetAllAsync();
            var t5 = customerQuery.GetAllAsync();
            var t7 = palletQuery.GetTrayPresetsAsync();

            await Task.WhenAll(t1, t2, t3, t4, t5, t7);

            var punnetTypes = await t1;
            var cultivars = await t2;
            var grades = await t3;
            var sizes = await t4;
            var customers = await t5;
            var presetList = await t7;

            // Punnet types and cultivars are kept only when Archived is not true, and customers
            // only when active. Grades and sizes are all kept, ordered by Order.
            punnetTypes.OrderBy(a => a.DisplayOrder).Where(a => a.Archived != true).ToList().ForEach(a => { punnetTypeList.Add(a); });
            cultivars.OrderBy(a => a.Description).Where(a => a.Archived != true).ToList().ForEach(a => { cultivarList.Add(a); });
            grades.OrderBy(a => a.Order).ToList().ForEach(a => { gradeList.Add(a); });
            sizes.OrderBy(a => a.Order).ToList().ForEach(a => { sizeList.Add(a); });
            customers.OrderBy(a => a.Name).Where(a => a.IsActive).ToList().ForEach(a => { customerList.Add(a); });

            // The local presetList hides the field, so this. is what assigns the new collection.
            this.presetList = new ObservableCollection<PalletTrayPreset>(presetList.OrderBy(a => a.PresetName));

            OnPropertyChanged(nameof(Presets));
        }
    }

    public void Clear()
    {
        this.DisplayNumber = newCentralPalletNumber.HasValue ? newCentralPalletNumber.ToString() : "no number";
        // Unlike the injecting constructor, this tolerates a null farmApp by falling back to an
        // empty name.
        this.Creator = farmApp?.YummyUser.Username ?? "";
        // This also sets EstimatedDeliveryDate to now, and the next line changes it to today at
        // midnight.
        this.PackedDate = DateTime.Now;
        this.EstimatedDeliveryDate = DateTime.Today;
        this.Trays.Clear();
        this.NewTrays = "";
        this.NewInnerCount = "";
        // Moving to null fires CurrentChanged, which clears NewInnerCount and re-queries the add
        // command.
        this.PunnetTypes.MoveCurrentTo(null);
        this.Cultivars.MoveCurrentTo(null);
        this.Customers.MoveCurrentTo(null);
        this.NewGrade = "";
        this.NewSize = "";
        this.TrayLineExistsWarning = false;
        // Notifies every form property at once, since most of the assignments above raise nothing.
        raise();
    }

    private void Cultivars_CurrentChanged(object sender, EventArgs e)
    {
        var cultivar = Cultivars.CurrentItem as Cultivar;

        checkNewLineAccepted();
    }

    /// <summary>
    /// Fires on every selection change, including from presets and Clear, so any inner count the
    /// user typed is replaced.
    /// </summary>
    private void PunnetTypes_CurrentChanged(object sender, EventArgs e)
    {
        var type = PunnetTypes.CurrentItem as PunnetType;

        if (type == null)
            this.NewInnerCount = "";
        else
            this.NewInnerCount = type.DefaultTrayCount.ToString();

        // Raised explicitly because the NewInnerCount setter does not notify.
        OnPropertyChanged(nameof(NewInnerCount));
        checkNewLineAccepted();
    }

    private bool trayLineExists(PalletTrayViewModel line, IEnumerable<PalletTrayViewModel> trays)
    {
        return existingTrayLine(line, trays) != null;
    }

    /// <summary>
    /// Grade and size compare case-insensitively: "Firsts" matches "firsts" and null matches null,
    /// but null does not match "Firsts". Returns null when nothing matches.
    /// </summary>
    public PalletTrayViewModel existingTrayLine(PalletTrayViewModel line, IEnumerable<PalletTrayViewModel> trays)
    {
        return trays.FirstOrDefault(a =>
                    a.CultivarId == line.CultivarId &&
                    a.PunnetTypeId == line.PunnetTypeId &&
                    a.InnerCount == line.InnerCount &&
                    a.Grade?.ToLowerInvariant() == line.Grade?.ToLowerInvariant() &&
                    a.Size?.ToLowerInvariant() == line.Size?.ToLowerInvariant());
    }

    /// <summary>
    /// A missing inner count or one that is not numeric falls back to the punnet type's default.
    /// For example, NewTrays "12" with an empty inner count and a default of 15 gives TrayCount 12
    /// and InnerCount 15. Blank grade or size becomes null.
    /// </summary>
    private PalletTrayViewModel readInputTray()
    {
        PunnetType punnetType = this.PunnetTypes.CurrentItem as PunnetType;
        Cultivar cultivar = this.Cultivars.CurrentItem as Cultivar;

        if (punnetType == null || cultivar == null)
            return null;

        if (string.IsNullOrWhiteSpace(NewTrays))
            return null;

        int q;

        if (!int.TryParse(NewTrays, out q))
            return null;

        decimal i;

        if (!decimal.TryParse(NewInnerCount, out i))
            i = (decimal)punnetType.DefaultTrayCount;

        return new PalletTrayViewModel()
        {
            Guid = Guid.NewGuid(),
            PunnetTypeId = punnetType.PunnetTypeId,
            PunnetTypeDescription = punnetType.Description,
            InnerCount = i,
            CultivarId = cultivar.CultivarGuid,
            CultivarDescription = cultivar.Description,
            Grade = String.IsNullOrWhiteSpace(NewGrade) ? null : NewGrade,
            Size = String.IsNullOrWhiteSpace(NewSize) ? null : NewSize,
            TrayCount = q,
        };
    }

    /// <summary>
    /// Asks bound controls to call CanAddTrayLine again.
    /// </summary>
    private void checkNewLineAccepted()
    {
        AddTrayLineCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Writes the backing fields directly, so the setters' command re-query is skipped, and raise()
    /// notifies afterwards. The selections in the collection views stay as they are.
    /// </summary>
    private void clearInput()
    {
        this.newTrays = "";
        this.newInnerCount = "";
        this.newGrade = "";
        this.newSize = "";
        this.NewPresetName = "";
        this.TrayLineExistsWarning = false;
        this.IsSavingPreset = false;
        this.raise();
    }

    /// <summary>
    /// Refreshes every form property and the save command's enabled state. Callers use it after
    /// changes that bypass notifying setters.
    /// </summary>
    private void raise()
    {
        OnPropertyChanged(nameof(TrayLineExistsWarning));
        OnPropertyChanged(nameof(DisplayNumber));
        OnPropertyChanged(nameof(Creator));
        OnPropertyChanged(nameof(PackedDate));
        OnPropertyChanged(nameof(EstimatedDeliveryDate));
        OnPropertyChanged(nameof(NewTrays));
        OnPropertyChanged(nameof(NewGrade));
        OnPropertyChanged(nameof(NewSize));
        OnPropertyChanged(nameof(NewInnerCount));
        OnPropertyChanged(nameof(NewPresetName));
        OnPropertyChanged(nameof(TrayCount));
        SavePalletCommand.RaiseCanExecuteChanged();
    }
}
