/*
 * Backs a view that shows one pallet held in the shed. Load takes a Pallet and fetches the punnet
 * type, cultivar and grade lookups the first time only. It then builds a PalletDisplayViewModel
 * and copies its values into this object's properties. Most of those properties are plain
 * auto-properties, so raise() must run after each batch of changes to notify bindings and re-check
 * the delete commands. Edit and delete requests leave through the Fixing and Deleted observables.
 * Deleting takes two steps: BeginDeletePalletCommand sets IsDeleting, and
 * ReallyDeletePalletCommand sends a PalletDeletedEvent through the message stream.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Prism.Commands;
using Yummy.App;
using GalviVan.UI;
using Yummy.List;
using Yummy.Packing;
using Yummy.Types;
using ZensaRix.Printing;

namespace ZensaRix.Shed
{
  public class PalletInShedViewModel : NavigationViewModelBase
  {
    /// <summary>
    /// Message stream that receives a PalletDeletedEvent when a delete is confirmed.
    /// </summary>
    private readonly IMessageStream mediator;
    private readonly IPunnetTypeQuery punnetQuery;
    private readonly ICultivarQuery cultivarQuery;
    private readonly IFruitGradeQuery gradeQuery;
    /// <summary>
    /// Lookup caches filled by LoadLists; the punnet list's count decides whether a fetch is
    /// needed.
    /// </summary>
    private readonly ObservableCollection<PunnetType> punnetTypeList;
    private readonly ObservableCollection<Cultivar> cultivarList;
    private readonly ObservableCollection<FruitGrade> gradeList;
    private readonly Yummy.App.FarmAppSettings farmApp;

    /// <summary>
    /// Pallet passed to the last Load; the edit and delete commands act on it and do nothing or
    /// stay disabled while it is null.
    /// </summary>
    private Pallet currentPallet;
    /// <summary>
    /// Display model built in Load; PrintPalletCommand prints it, so printing relies on Load having
    /// run first.
    /// </summary>
    private PalletDisplayViewModel palletVM;
    /// <summary>
    /// Both subjects are exposed only through AsObservable, so subscribers can listen but cannot
    /// push values themselves.
    /// </summary>
    private readonly Subject<Pallet> fixingSubject = new Subject<Pallet>();
    private readonly Subject<Guid> deletedSubject = new Subject<Guid>();

    string deleteReason;
    bool isDeleting;

    /// <summary>
    /// Fills a fixed sample pallet with three trays and sets IsFake to true; none of the services
    /// or commands are assigned here.
    /// </summary>
    public PalletInShedViewModel()
    {
      var inner = 15;

      DisplayNumber = "130845";
      PackedAt = DateTimeOffset.Now;
      EstimatedDeliveryDate = DateTime.Now;
      DateShipped = DateTime.Now;
      ShippedStatus = "In Stock";
      StationName = "Some-PC";
      SaleDescription = "1499";
      IsShipped = true;
      IsFake = true;

      Trays = new ObservableCollection<PalletTrayViewModel>();
      Trays.Add(new PalletTrayViewModel 
      {
        CultivarDescription = "Splendor",
        TrayCount = 36,
        PunnetTypeDescription = "250g (15)",
        InnerCount = inner,
        Size = "XL",
        Grade = "Firsts",
      });

      Trays.Add(new PalletTrayViewModel
      {
        CultivarDescription = "Splendor",
        TrayCount = 18,
        PunnetTypeDescription = "500g (8)",
        InnerCount = inner,
        Size = "XXL",
        Grade = "Seconds"
      });

      Trays.Add(new PalletTrayViewModel
      {
        CultivarDescription = "Fortuna",
        TrayCount = 78,
        PunnetTypeDescription = "250g (15)",
        InnerCount = inner,
        Size = "XXL",
        Grade = "Firsts"
      });

    }

    public PalletInShedViewModel(
        IMessageStream mediator,
        IPunnetTypeQuery punnetQuery,
        ICultivarQuery cultivarQuery,
        IFruitGradeQuery gradeQuery,
        FarmAppSettings farmApp)
    {
      this.mediator = mediator;
      this.punnetQuery = punnetQuery;
      this.cultivarQuery = cultivarQuery;
      this.gradeQuery = gradeQuery;
      this.farmApp = farmApp;

      punnetTypeList = [];
      cultivarList = [];
      gradeList = [];

      Trays = new ObservableCollection<PalletTrayViewModel>();

      EditPalletCommand = new DelegateCommand(ExecuteEditPallet);
      PrintPalletCommand = new DelegateCommand(ExecutePrintPallet);
      ChoosePrinterCommand = new DelegateCommand(ExecuteChoosePrinter);
      BeginDeletePalletCommand = new DelegateCommand(ExecuteBeginDeletePallet, CanBeginDelete);
      ReallyDeletePalletCommand = new DelegateCommand(ExecuteReallyDeletePallet, CanReallyDelete);
    }

    

    public DateTimeOffset PackedAt { get; set; }
    public string Creator { get; set; }
    public string DisplayNumber { get; set; }
    public DateTime EstimatedDeliveryDate { get; set; }
    public ObservableCollection<PalletTrayViewModel> Trays { get;private set; }
    public int TrayCount
    {
      get
      {
        // Null tray counts add zero; with the three sample trays this gives 36 + 18 + 78 = 132.
        return Trays.Sum(a => a.TrayCount ?? 0);
      }
    }
    public string SaleDescription { get; private set; }
    public string StationName { get; private set; }
    public string ShippedStatus { get; private set; }
    public DateTimeOffset? DateShipped { get; private set; }
    public bool IsShipped { get;private set; }
    public bool IsFake { get; private set; }

    public string DeleteReason
    {
      get => deleteReason;
      set
      {
        deleteReason = value;
        OnPropertyChanged("DeleteReason");
        ReallyDeletePalletCommand.RaiseCanExecuteChanged();
      }
    }
    public bool IsDeleting
    {
      get => isDeleting;
      set
      {
        isDeleting = value;
        base.OnPropertyChanged("IsDeleting");
      }
    }

    public IObservable<Pallet> Fixing => fixingSubject.AsObservable();
    public IObservable<Guid> Deleted => deletedSubject.AsObservable();

    public DelegateCommand EditPalletCommand { get; private set; }
    public DelegateCommand PrintPalletCommand { get; private set; }
    public DelegateCommand ChoosePrinterCommand { get; private set; }
    public DelegateCommand BeginDeletePalletCommand { get; private set; }
    public DelegateCommand ReallyDeletePalletCommand { get; private set; }

    /// <summary>
    /// Hands the current pallet to Fixing subscribers and then refreshes bindings; nothing happens
    /// before a pallet is loaded.
    /// </summary>
    private async void ExecuteEditPallet()
    {
      if (currentPallet == null) return;
      fixingSubject.OnNext(currentPallet);
      raise();
    }

    private async void ExecutePrintPallet()
    {
      await PalletLabelGenerator.PrintAsync(
        palletVM, farmApp.LocalConfig, farmApp.Logger);

    }
    private async void ExecuteChoosePrinter()
    {
      var printer = new RegularPrinter("PalletLabelPrinter", farmApp.LocalConfig, farmApp.Logger);
      await printer.ChoosePrinter();
    }

    private void ExecuteBeginDeletePallet()
    {
      IsDeleting = true;
      ReallyDeletePalletCommand.RaiseCanExecuteChanged();
    }
    private bool CanBeginDelete()
    {
      // A pallet tied to a sale through either SaleGuid or SaleId cannot be deleted; with no
      // pallet loaded the result is false as well.
      bool isSale = currentPallet != null && (currentPallet.SaleGuid != null || currentPallet.SaleId != null);
      bool result = currentPallet != null && !isSale;
      return result;
    }

    private async void ExecuteReallyDeletePallet()
    {
      if (currentPallet == null) return;
      // The event gets a new Guid of its own, alongside the pallet's guid and the reason the user
      // typed.
      var msg = new PalletDeletedEvent(Guid.NewGuid(), currentPallet.PalletGuid, DeleteReason);
      // Deleted fires only after SendAsync completes; if SendAsync throws, the notification and
      // the state reset below are skipped.
      await mediator.SendAsync(msg);
      deletedSubject.OnNext(msg.PalletGuid);
      IsDeleting = false;
      raise();
      DeleteReason = "";
    }

    /// <summary>
    /// Uses the same condition as CanBeginDelete, so neither IsDeleting nor DeleteReason affects
    /// whether confirming is enabled.
    /// </summary>
    private bool CanReallyDelete()
    {
      return CanBeginDelete();
    }





    public async Task Load(Pallet pallet)
    {
      currentPallet = pallet;
      // The lookups must be loaded first because FromPallet receives the punnet type and cultivar
      // lists.
      await LoadLists();

      palletVM = PalletDisplayViewModel.FromPallet(
        pallet, farmApp.Org, 
        punnetTypeList, cultivarList);
      DisplayNumber = palletVM.DisplayNumber;
      Creator = palletVM.Creator;
      PackedAt = palletVM.PackedAt;
      EstimatedDeliveryDate = palletVM.EstimatedDeliveryDate;
      Trays.Clear();
      // Trays now refers to the display model's own collection. A later Clear() swaps in a fresh
      // collection and leaves palletVM.Trays intact.
      Trays = palletVM.Trays;
      SaleDescription = palletVM.SaleDescription;
      // StationName is read from the pallet itself rather than from the display model.
      StationName = pallet.StationName;
      ShippedStatus = palletVM.ShippedStatus;
      DateShipped = palletVM.DateShipped;
      IsShipped = palletVM.IsShipped;
      IsFake = false;
      IsDeleting = false;
      // The assignments above raise no notifications; raise sends them and re-checks the delete
      // commands for the new pallet.
      raise();
    }

    async Task LoadLists(bool reload = false)
    {
      // Fetches only on first use or when reload is requested; if the punnet query returns
      // nothing, the count stays zero and the next call fetches again.
      if (reload || punnetTypeList.Count == 0)
      {
        // All three lists are cleared together, so a refill never appends to stale entries.
        punnetTypeList.Clear(); cultivarList.Clear();gradeList.Clear();

        var lists = await punnetQuery.GetAllAsync();
        var cs = await cultivarQuery.GetAllAsync();
        var grds = await gradeQuery.GetAllAsync();

        lists.ToList().ForEach(a => punnetTypeList.Add(a));
        cs.ToList().ForEach(a => cultivarList.Add(a));
        grds.ToList().ForEach(a => gradeList.Add(a));
      }

    }
    

    /// <summary>
    /// Resets the displayed values and gives Trays a new empty collection; currentPallet,
    /// IsDeleting and IsFake keep their values, so the commands still act on the last loaded
    /// pallet.
    /// </summary>
    public void Clear()
    {
      DisplayNumber = "";
      Creator = "";
      PackedAt = DateTimeOffset.Now;
      EstimatedDeliveryDate = DateTime.Today;
      DateShipped = null;
      ShippedStatus = null;
      StationName = null;
      SaleDescription = null;
      IsShipped = false;
      Trays = new ObservableCollection<PalletTrayViewModel>();
      raise();
    }

    /// <summary>
    /// Notifies bindings for every displayed property in one batch, TrayCount included since it is
    /// computed from Trays, then re-evaluates both delete commands.
    /// </summary>
    private void raise()
    {
      OnPropertyChanged("DisplayNumber");
      OnPropertyChanged("Creator");
      OnPropertyChanged("PackedAt");
      OnPropertyChanged("EstimatedDeliveryDate");
      OnPropertyChanged("DateShipped");
      OnPropertyChanged("IsShipped");
      OnPropertyChanged("ShippedStatus");
      OnPropertyChanged("StationName");
      OnPropertyChanged("SaleDescription");
      OnPropertyChanged("Trays");
      OnPropertyChanged("TrayCount");
      BeginDeletePalletCommand.RaiseCanExecuteChanged();
      ReallyDeletePalletCommand.RaiseCanExecuteChanged();
    }

  }
}
