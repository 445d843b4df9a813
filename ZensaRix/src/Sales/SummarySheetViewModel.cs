/*
 * Shows one season's sales with totals per customer. A season change in the navigator, or
 * navigating here, runs Load. Load fetches the season's sales into seasonSales and the displayed
 * Sales, then builds the customer totals and the season sums of Owing and TraysUnpriced. Selecting
 * a customer in CustomerTotalsList refills Sales with that customer's share of seasonSales, and
 * clearing the selection restores all of them. loadVersion discards results from loads that a
 * newer load has overtaken. Edit requests go out through the EditSale observable, and a command
 * writes the displayed sales to CSV and opens it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.ComponentModel;
using System.Threading.Tasks;
using Prism.Commands;
using Yummy.Sales;
using GalviVan.UI;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using Yummy.List;
using Yummy.Types;
using Yummy.Reporter;
using Yummy.App;
using System.IO;
using ZensaRix.CommonViews;

namespace ZensaRix.Sales;

public class SummarySheetViewModel : NavigationViewModelBase
{
    private readonly IMessageStream mediator;

    private readonly ISaleQuery saleQuery;
    private readonly IPunnetTypeQuery punnetQuery;
    private readonly ICultivarQuery cultivarQuery;

    private readonly ObservableCollection<PunnetType> punnetTypeList;
    private readonly ObservableCollection<Cultivar> cultivarList;
    private readonly SeasonNavigatorViewModel seasonNavigator;
    private readonly List<Sale> seasonSales;

    private readonly FarmAppSettings farmApp;
    /// <summary>
    /// ExecuteEdit pushes the chosen sale into this subject, and subscribers see it through
    /// EditSale.
    /// </summary>
    private readonly Subject<Sale> editSubject = new();
    private string? saleType;
    private readonly int seasonStartMonth;
    private YummySeason? season;
    private int loadVersion;

    public SummarySheetViewModel()
    {
        seasonStartMonth = 7;
        seasonNavigator = new SeasonNavigatorViewModel(seasonStartMonth);
        Sales = [];
    }

    public SummarySheetViewModel(ISaleQuery saleQuery,
                                 IMessageStream mediator,
                                 IPunnetTypeQuery punnetQuery,
                                 ICultivarQuery cultivarQuery,
                                 FarmAppSettings farmApp)
    {
        this.saleQuery = saleQuery;
        this.mediator = mediator;
        this.punnetQuery = punnetQuery;
        this.cultivarQuery = cultivarQuery;

        // The organisation's season start month sets the season boundaries used by the navigator.
        seasonStartMonth = farmApp.Org.SeasonStartMonth;
        this.farmApp = farmApp;

        seasonNavigator = new SeasonNavigatorViewModel(seasonStartMonth);
        // Only SelectedSeason changes trigger a reload, and other navigator properties are
        // ignored.
        seasonNavigator.PropertyChanged += SeasonNavigator_PropertyChanged;

        punnetTypeList = new ObservableCollection<PunnetType>();
        cultivarList = new ObservableCollection<Cultivar>();

        seasonSales = [];
        Sales = [];
        // SalesCV wraps the same Sales collection. Customer filtering works by refilling Sales,
        // not by filtering the view.
        SalesCV = new ListCollectionView(Sales);

        customerTotals = [];
        CustomerTotalsList = new ListCollectionView(customerTotals);
        CustomerTotalsList.CurrentChanged += CustomerTotalsList_CurrentChanged;

        EditSaleCommand = new DelegateCommand<Sale>(ExecuteEdit);
        ShowAllCommand = new DelegateCommand(ExecuteShowAll);
        ReportOneLineCommand = new DelegateCommand(ExecuteReportOneLine);
    }

	private void CustomerTotalsList_CurrentChanged(object? sender, EventArgs e)
    {
        // A null current item, set by ShowAll or by Load, shows every sale of the season.
        if (CustomerTotalsList.CurrentItem is not CustomerWithTotals cust) {
            Sales.Clear();
            foreach (Sale s in seasonSales) {
                Sales.Add(s);
            }
        }
        else {
            Sales.Clear();
            // A sale matches if it is delivered to the customer or billed to them. A sale with
            // CustomerId A and DeliverToCustomer B therefore appears under both A and B.
            foreach (Sale s in seasonSales.Where
                                (a => (a.DeliverToCustomer.HasValue
                                        && a.DeliverToCustomer.Value == cust.CustomerId)
                                    || a.CustomerId == cust.CustomerId))
            {
                Sales.Add(s);
            }
        }
        // HasSelection is computed from the current item, so it is raised after every change.
        OnPropertyChanged("HasSelection");
    }

    public SeasonNavigatorViewModel SeasonNavigator => seasonNavigator;
    public YummySeason? Season => season;
    public ObservableCollection<Sale> Sales { get; private set; }
    public ListCollectionView SalesCV { get; private set; }
    public ListCollectionView CustomerTotalsList { get; private set; }

    public decimal? Owing { get; private set; }

    public decimal? TraysUnpriced { get; private set; }

    public bool HasSelection => CustomerTotalsList.CurrentItem != null;

    string? message;
    public string? Message
    {
        get => message;
        set {
            message = value;
            OnPropertyChanged(nameof(Message));
            // HasMessage is derived from message, so it is raised with it.
            OnPropertyChanged(nameof(HasMessage));
        }
    }

    public bool HasMessage => !String.IsNullOrEmpty(message);

    public IObservable<Sale> EditSale => editSubject.AsObservable();

    void SeasonNavigator_PropertyChanged
                              (object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "SelectedSeason") {
            LoadAndShowErrors();
        }
    }

    private async void LoadAndShowErrors()
    {
        try {
            await Load();
        }
        catch (Exception ex) {
            // Only the failure path resets the busy flag here, because a successful Load clears it
            // itself.
            seasonNavigator.IsWorking = false;
            Message = ex.Message;
        }
    }

    ObservableCollection<CustomerWithTotals> customerTotals;

    public DelegateCommand<Sale> EditSaleCommand { get; private set; }
    public DelegateCommand ShowAllCommand { get; private set; }
    public DelegateCommand ReportOneLineCommand { get; private set; }

    void ExecuteEdit(Sale sale) => editSubject.OnNext(sale);

    void ExecuteShowAll() => CustomerTotalsList.MoveCurrentTo(null);

    async void ExecuteReportOneLine()
    {
        string? filename = null;
        try {
            var chargeTypes
                    = new ObservableCollection<SaleChargeType>
                            (SaleChargeType.GetDefaultList());
            SalesReporter reporter
                          = await SalesReporter.Create(farmApp.OutputFolder,
                                                  farmApp.Logger);
            // The report uses the displayed Sales, so it holds only the selected customer's sales
            // when one is selected.
            filename = await reporter.SalesListCsv(Sales,
                                                   punnetTypeList,
                                                   chargeTypes);
            // If no file is produced, nothing is opened and no message is set.
            if (filename != null && File.Exists(filename)) {
                System.Diagnostics.Process.Start
                    (new System.Diagnostics.ProcessStartInfo(filename)
                            { UseShellExecute = true});
            }
        }
        catch (Exception ex) {
            Message = ex.Message;
        }
    }

    public async Task Load()
    {
        // The season is read before any await, so a later change to the navigator does not alter
        // what this load stores.
        Yummy.Types.YummySeason newSeason = seasonNavigator.SelectedSeason;
        int version = ++loadVersion;
        seasonNavigator.IsWorking = true;
        season = null;
        // seasonSales is cleared before MoveCurrentTo(null), because that call fires
        // CurrentChanged, which refills Sales from seasonSales.
        seasonSales.Clear();
        CustomerTotalsList.MoveCurrentTo(null);
        Sales.Clear();
        customerTotals.Clear();
        Owing = null;
        TraysUnpriced = null;
        raise();
        await LoadLists();
        // Sales are ordered newest first, and those with the same date are ordered by GrowerSaleId
        // descending.
        Sale[] saleList = (await saleQuery.GetSeasonAsync(newSeason))
                                .OrderByDescending(a => a.SaleDate)
                                .ThenByDescending(a => a.GrowerSaleId)
                                .ToArray();
        // A newer Load started during the awaits owns the state now. This load exits without
        // clearing IsWorking and leaves that to the newer load.
        if (version != loadVersion) {
            return;
        }
        for (int i = 0; i < saleList.Length; ++i) {
            seasonSales.Add(saleList[i]);
            Sales.Add(saleList[i]);
        }
        seasonNavigator.IsWorking = false;
        season = newSeason;
        var totals
                = CustomerWithTotals.FromSeasonSalesEffectiveCustomer
                                (saleList, newSeason);
        foreach (var total in totals) {
            customerTotals.Add(total);
        }
        // The season figures are sums over the customer totals, with each TraysUnpriced value
        // converted to decimal before adding.
        Owing = totals.Sum(a => a.Owing);
        TraysUnpriced = totals.Sum(a => (decimal) a.TraysUnpriced);
        raise();
    }

    async Task LoadLists(bool reload = false)
    {
        // Both lists are fetched only while the punnet type list is empty, unless reload is
        // requested. Both are then replaced together.
        if (reload || punnetTypeList.Count == 0) {
            var punnetTypes = await punnetQuery.GetAllAsync();
            var cults = await cultivarQuery.GetAllAsync();
            punnetTypeList.Clear();
            cultivarList.Clear();
            punnetTypes.ToList().ForEach(a => punnetTypeList.Add(a));
            cults.ToList().ForEach(a => cultivarList.Add(a));
        }
    }

    public void Clear()
    {
        raise();
    }

    /// <summary>
    /// This raises change notifications for properties whose values are reassigned and not
    /// observable themselves, such as Owing, TraysUnpriced and Season.
    /// </summary>
    private void raise()
    {
        OnPropertyChanged("CustomerTotalsList");
        OnPropertyChanged("Sales");
        OnPropertyChanged("Season");
        OnPropertyChanged("Owing");
        OnPropertyChanged("TraysUnpriced");
     }

    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        // Every navigation reloads the navigator's currently selected season.
        LoadAndShowErrors();
    }

}
