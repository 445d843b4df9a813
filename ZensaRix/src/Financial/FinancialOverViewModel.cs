/*
 * Loads the non-archived divisions and the locations once, on the first visit, then restores the
 * last chosen ones from the local config by division code and location id. RunCommand writes the
 * new choice back to the config and fills Weeks from the assembler for the season shown.
 * ReportCommand fills Report with one of five reports, taken from the financial web query or built
 * from payroll costs and contractors. Both commands share IsWorking: each sets it while running,
 * and both stay disabled until it clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using Prism.Commands;
using GalviVan.Finance;
using GalviVan.Picking;
using GalviVan.Sales;
using GalviVan.UI;
using Yummy.App;
using Yummy.Central;
using Yummy.Contractors;
using Yummy.Financial;
using Yummy.List;
using Yummy.Payroll;
using Yummy.Picking;
using Yummy.Sales;
using Yummy.Types;

namespace ZensaRix.Financial
{
    /// <summary>
    /// Financial screen: the season's production weeks (picked, packed, sold, costs) for the chosen
    /// divisions and locations. The choice is kept in the local config and shown again next time.
    /// The season's reports (cultivar income, daily picking pay, weekly sales, contractor year to
    /// date and contractor weeks) are shown in Report.
    /// </summary>
    public class FinancialOverViewModel : NavigationViewModelBase
    {
        /// <summary>
        /// Config keys. Their values are comma-joined division codes and location ids, written in
        /// ExecuteRun and read back in OnNavigatedTo.
        /// </summary>
        public const string SelectedDivisionsKey = "financialSelectedDivisions";
        public const string SelectedLocationsKey = "financialSelectedLocations";

        private readonly IAppConfig config;
        private readonly ProductionWeeksAssembler assembler;
        private readonly FarmAppSettings farmApp;
        private readonly IDivisionQuery divisionQuery;
        private readonly ILocationQuery locationQuery;
        /// <summary>
        /// Builds a fresh financial query for each report, passing RefreshReports as its flag.
        /// </summary>
        private readonly Func<bool, FinancialWebQuery> makeFinancialQuery;
        private readonly IPayrollCostQuery payrollCostQuery;
        private readonly IContractorQuery contractorQuery;
        private readonly IOrgConfigQuery orgConfigQuery;

        public FinancialOverViewModel(Func<bool, FinancialWebQuery> makeFinancialQuery, DailyPickingWebQuery pickStatsQuery,
                                      IPunnetTypeQuery punnetQuery, ISalesReportingQuery salesReportingQuery, SaleLocalQuery saleQuery,
                                      IPayrollCostQuery payrollCostQuery, IAppConfig config, ProductionWeeksAssembler assembler,
                                      FarmAppSettings farmApp, IPickingQuery pickingQuery, IContractorQuery contractorQuery,
                                      IDivisionQuery divisionQuery, ILocationQuery locationQuery, IAppSettingsQuery settingsQuery,
                                      IOrgConfigQuery orgConfigQuery)
        {
            this.makeFinancialQuery = makeFinancialQuery;
            this.payrollCostQuery = payrollCostQuery;
            this.contractorQuery = contractorQuery;
            this.orgConfigQuery = orgConfigQuery;
            ReportCommand = new DelegateCommand<string>(ExecuteReport, _ => !IsWorking);
            Title = "Financial";
            this.config = config;
            this.assembler = assembler;
            this.farmApp = farmApp;
            this.divisionQuery = divisionQuery;
            this.locationQuery = locationQuery;
            // Starts at the season holding today. The organisation's season start month decides
            // where one season ends and the next begins.
            Season = YummySeason.FromDate(DateTime.Today, farmApp.Org.SeasonStartMonth);
            // Run waits for the lists, because the restored selection is only known after
            // OnNavigatedTo has filled them.
            RunCommand = new DelegateCommand<object[]>(ExecuteRun, _ => ListsLoaded && !IsWorking);
            PreviousSeasonCommand = new DelegateCommand(() => Season = Season.GetLastSeason());
            NextSeasonCommand = new DelegateCommand(() => Season = Season.GetNextSeason());
        }

        public ObservableCollection<Division> Divisions { get; } = new ObservableCollection<Division>();
        public ObservableCollection<Location> Locations { get; } = new ObservableCollection<Location>();
        /// <summary>
        /// Holds the choice from the last run, or the one restored from config. ExecuteRun falls
        /// back to it when the view passes no list.
        /// </summary>
        public List<Division> selectedDivisions { get; private set; } = new List<Division>();
        public List<Location> selectedLocations { get; private set; } = new List<Location>();
        public ObservableCollection<ProductionData> Weeks { get; } = new ObservableCollection<ProductionData>();
        /// <summary>
        /// Handed to the assembler unchanged on each run; 1.10 is its starting value.
        /// </summary>
        public double OverfillFactor { get; set; } = 1.10;

        /// <summary>Takes the division list's and the location list's SelectedItems.</summary>
        public DelegateCommand<object[]> RunCommand { get; }
        public DelegateCommand PreviousSeasonCommand { get; }
        public DelegateCommand NextSeasonCommand { get; }

        private YummySeason season;
        public YummySeason Season { get => season; private set { season = value; RaisePropertyChanged(); } }

        private bool listsLoaded;
        /// <summary>
        /// Setting it re-checks RunCommand's CanExecute, so the run button enables once the lists
        /// are in.
        /// </summary>
        public bool ListsLoaded { get => listsLoaded; private set { listsLoaded = value; RaisePropertyChanged(); RunCommand.RaiseCanExecuteChanged(); } }

        private bool isWorking;
        /// <summary>
        /// Re-checks both commands' CanExecute, so the run and report buttons are disabled together
        /// while either one works.
        /// </summary>
        public bool IsWorking { get => isWorking; private set { isWorking = value; RaisePropertyChanged(); RunCommand.RaiseCanExecuteChanged(); ReportCommand.RaiseCanExecuteChanged(); } }

        /// <summary>
        /// Takes "cultivars", "pickingpay", "sales", "contractorytd" or "contractorweeks".
        /// </summary>
        public DelegateCommand<string> ReportCommand { get; }

        /// <summary>Asks the server to compile the cultivar, picking pay and sales figures afresh.</summary>
        public bool RefreshReports { get; set; }

        private IEnumerable report;
        public IEnumerable Report { get => report; private set { report = value; RaisePropertyChanged(); } }

        private string message;
        public string Message { get => message; set { message = value; RaisePropertyChanged(); } }

        public override async void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            // The lists are filled only once; later visits keep the loaded lists and the user's
            // choice.
            if (ListsLoaded)
                return;
            try
            {
                // Archived divisions are left out, so a stored code that belongs to an archived
                // division drops out of the restored choice.
                foreach (var d in (await divisionQuery.GetAllAsync()).Where(d => !d.Archived))
                    Divisions.Add(d);
                foreach (var l in (await locationQuery.GetAllAsync()).OrderBy(l => l.LocationName))
                    Locations.Add(l);
                // A missing key gives an empty string, and RemoveEmptyEntries turns that into no
                // codes rather than one empty code. For example, "A,,B" gives A and B.
                var codes = (config.Get(SelectedDivisionsKey) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
                var ids = (config.Get(SelectedLocationsKey) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
                selectedDivisions = Divisions.Where(d => codes.Contains(d.DivisionCode)).ToList();
                // Location ids are compared as text, which matches how ExecuteRun joined them.
                selectedLocations = Locations.Where(l => ids.Contains(l.Id.ToString())).ToList();
                ListsLoaded = true;
            }
            catch (Exception ex)
            {
                // On failure ListsLoaded stays false, so RunCommand stays disabled and the message
                // shows the error.
                Message = ex.Message;
            }
        }

        /// <summary>
        /// No division or location chosen means all of them.
        /// </summary>
        private async void ExecuteRun(object[] selections)
        {
            // Index 0 holds the division list's selection and index 1 the location list's, in the
            // order ArrayMultiConverter passes them. A null array, or a value that is not a list,
            // keeps the previous choice. OfType drops anything that is not a Division or a
            // Location.
            selectedDivisions = ((selections?[0] as IList) ?? selectedDivisions).OfType<Division>().ToList();
            selectedLocations = ((selections?[1] as IList) ?? selectedLocations).OfType<Location>().ToList();
            // The choice is saved before the run starts, so it is kept even if assembling fails.
            config.Set(SelectedDivisionsKey, string.Join(",", selectedDivisions.Select(d => d.DivisionCode)));
            config.Set(SelectedLocationsKey, string.Join(",", selectedLocations.Select(l => l.Id)));
            await config.Save();
            IsWorking = true;
            // Cleared first, so a failed run leaves no weeks from an earlier season on screen.
            Weeks.Clear();
            Message = $"Assembling {Season}...";
            try
            {
                // When nothing is chosen, empty code and id arrays are passed as they are.
                var weeks = await assembler.Assemble(Season, OverfillFactor,
                                                      selectedDivisions.Select(d => d.DivisionCode).ToArray(),
                                                      selectedLocations.Select(l => l.Id).ToArray());
                foreach (var w in weeks)
                    Weeks.Add(w);
                Message = $"{Weeks.Count} weeks";
            }
            catch (Exception ex)
            {
                farmApp.Logger?.Log(ex.Message, Yummy.Logging.Category.Exception);
                Message = ex.Message;
            }
            // Reached after success and after a caught error, so the commands enable again either
            // way.
            IsWorking = false;
        }

        private async void ExecuteReport(string which)
        {
            IsWorking = true;
            Report = null;
            Message = $"Loading {Season}...";
            // The refresh flag is read when the report is asked for, so changing it affects only
            // the next report.
            var query = makeFinancialQuery(RefreshReports);
            // The sales report ends at the week holding today, or at the season's last week once
            // the season is over. For a past season, Season.EndDate is earlier than today and is
            // the one used.
            var lastWeek = YummyWeek.FromDate(DateTime.Today < Season.EndDate ? DateTime.Today : Season.EndDate);
            try
            {
                // A name that matches no case leaves Report null and clears the message.
                switch (which)
                {
                    case "cultivars":
                        // Each report is sorted here and made into a list before it reaches
                        // Report.
                        Report = (await query.GetCultivarIncomeAsync(Season)).OrderBy(a => a.Cultivar).ToList();
                        break;
                    case "pickingpay":
                        Report = (await query.GetDailyPickingPayAsync(Season)).OrderBy(a => a.WorkDate).ToList();
                        break;
                    case "sales":
                        Report = (await query.GetSalesTotalsWeeklyAsync(YummyWeek.FromDate(Season.StartDate), lastWeek)).OrderBy(a => a.WeekStarting).ToList();
                        break;
                    case "contractorytd":
                        Report = await GetContractorYTD();
                        break;
                    case "contractorweeks":
                        // Activity cost rows carry an activity id, not a business.
                        var costs = (await payrollCostQuery.GetPayPeriodsAsync(Season.StartDate, Season.EndDate))
                            .Where(a => a.ReportType != PayrollCosts.ReportTypeActivity).ToList();
                        var contractors = (await contractorQuery.GetAllAsync()).ToArray();
                        // Wrapped in a ListCollectionView so that ContractorReportsComparer sets
                        // the row order the grid shows.
                        var weeks = new ListCollectionView((await IBusinessPayrollReport.GenerateReports(contractors, costs, orgConfigQuery)).ToList());
                        weeks.CustomSort = new ContractorReportsComparer();
                        Report = weeks;
                        break;
                }
                // Cleared on success; unlike a run, a report shows no row count.
                Message = null;
            }
            catch (Exception ex)
            {
                farmApp.Logger?.Log(ex.Message, Yummy.Logging.Category.Exception);
                Message = ex.Message;
            }
            IsWorking = false;
        }

        /// <summary>
        /// One row per contractor: the season's weekly contractor bills summed, each week at the GST
        /// rate in force at its end.
        /// </summary>
        private async System.Threading.Tasks.Task<List<ContractorYTDReportVM>> GetContractorYTD()
        {
            // Only contractor-type cost rows are counted; rows of any other report type are left
            // out.
            var costs = (await payrollCostQuery.GetPayPeriodsAsync(Season.StartDate, Season.EndDate))
                .Where(a => a.ReportType == PayrollCosts.ReportTypeContractor);
            var contractors = await contractorQuery.GetAllAsync();
            var bills = new List<ContractorPayrollReport>();
            // Grouping by contractor and the first day of the pay period gives one bill per
            // contractor per week. For example, three cost rows for contractor 7 that start on the
            // same day become one bill.
            foreach (var g in costs.GroupBy(a => new { a.EntityId, a.FirstDay }))
            {
                var contractor = contractors.FirstOrDefault(a => a.Id == g.Key.EntityId);
                // Cost rows whose contractor is not in the contractor list are skipped.
                if (contractor == null)
                    continue;
                var week = YummyWeek.FromDate(g.Key.FirstDay);
                // Each week's rate is looked up at that week's end date, with one awaited call per
                // bill.
                bills.Add(ContractorPayrollReport.FromPayslips(week, g, contractor, await orgConfigQuery.GetGSTRateAsync(week.EndDate)));
            }
            // Bills are grouped again by contractor, so each year-to-date row holds all of that
            // contractor's weeks. Rows are ordered by contractor name.
            return bills.GroupBy(a => a.ContractorId).Select(g => new ContractorYTDReportVM(g.ToList())).OrderBy(a => a.ContractorName).ToList();
        }
    }

    /// <summary>
    /// Passes the values of a MultiBinding on as one array (the command parameter of RunCommand).
    /// </summary>
    public class ArrayMultiConverter : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// ToArray copies the values, so the command gets its own array rather than the binding's.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) => values.ToArray();
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }
}
