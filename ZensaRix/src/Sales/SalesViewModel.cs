/*
 * Switches a sales screen between a summary sheet and a single-sale sheet, both supplied as child
 * view models. An edit request from the summary records the current state, switches to the
 * single-sale state and loads that sale into the office sheet. When the office sheet reports it
 * closed, the summary is refreshed and the recorded state comes back. Setters raise change
 * notifications so bound views follow ScreenState and the other values.
 */
using System;
using Yummy.App;
using GalviVan.UI;
using Yummy.Sales;
using Yummy.Types;

namespace ZensaRix.Sales;

public class SalesViewModel : NavigationViewModelBase
{
    private readonly IMessageStream messageStream;
    private readonly ISaleQuery saleQuery;
    private readonly FarmAppSettings app;
    private readonly SummarySheetViewModel summarySheet;
    private readonly SaleOfficeViewModel saleOfficeSheet;

    private bool isWorking;
    private string numberMessage;
    private SaleScreenStates screenState;
    /// <summary>
    /// Written only by onEditSale and read by onOfficeClosed; until an edit happens it holds the
    /// enum's default value.
    /// </summary>
    private SaleScreenStates returnToState;

    public SalesViewModel()
    {
        summarySheet = new SummarySheetViewModel();
        saleOfficeSheet = new SaleOfficeViewModel();

        screenState = SaleScreenStates.SaleSummary;
    }
    public SalesViewModel(IMessageStream messageStream, ISaleQuery saleQuery,
        FarmAppSettings appSettings,
        SummarySheetViewModel summarySheet, SaleOfficeViewModel saleOfficeSheet)
    {
        this.messageStream = messageStream;
        this.saleQuery = saleQuery;
        this.summarySheet = summarySheet;
        this.saleOfficeSheet = saleOfficeSheet;

        // These subscriptions are the only route by which the child sheets drive this view model.
        this.summarySheet.EditSale.Subscribe(onEditSale);
        this.saleOfficeSheet.OfficeClosed.Subscribe(onOfficeClosed);

        screenState = SaleScreenStates.SaleSummary;

        this.app = appSettings;
    }

    public bool IsWorking {
        get => isWorking;
        set {
            isWorking = value;
            OnPropertyChanged(nameof(IsWorking));
        }
    }
    public string NumberMessage {
        get => numberMessage;
        set {
            numberMessage = value;
            OnPropertyChanged(nameof(NumberMessage));
        }
    }
    public SummarySheetViewModel SummarySheet => summarySheet;

    public SaleOfficeViewModel SaleOfficeSheet => saleOfficeSheet;

    public SaleScreenStates ScreenState {
        get => screenState;
        set {
            screenState = value;
            OnPropertyChanged(nameof(ScreenState));
        }
    }

    private async void onEditSale(Sale s)
    {
        // Remember where the edit came from before switching, so closing the single-sale view goes
        // back there. A double-click with no sale selected opens nothing.
        if(s == null) return;
        returnToState = ScreenState;
        ScreenState = SaleScreenStates.SingleSale;

        // The state changes before the load is awaited, so the single-sale view shows while the
        // sale loads.
        await saleOfficeSheet.Load(s);
    }

    private void onOfficeClosed(Guid guid)
    {
        summarySheet.OnNavigatedTo();
        ScreenState = returnToState;
    }
    private void goToSummary(bool force = false)
    {
        // With force true the summary is reset and refreshed even when it is already showing.
        if (ScreenState != SaleScreenStates.SaleSummary | force) {
            ScreenState = SaleScreenStates.SaleSummary;
            summarySheet.OnNavigatedTo();
        }

    }
    private async System.Threading.Tasks.Task goToThisSale(Sale sale)
    {
        // A sale without a SaleGuid is ignored; unlike onEditSale, no return state is recorded.
        if (!sale.SaleGuid.HasValue) return;
        ScreenState = SaleScreenStates.SingleSale;
        await saleOfficeSheet.Load(sale);
    }

    public override async void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        // Only the sheet matching the current state is refreshed; any other state refreshes
        // neither.
        if(ScreenState == SaleScreenStates.SaleSummary)
            summarySheet.OnNavigatedTo();
        else if(ScreenState == SaleScreenStates.SingleSale)
            saleOfficeSheet.OnNavigatedTo();
    }
}
