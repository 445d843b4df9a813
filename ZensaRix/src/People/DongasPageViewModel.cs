/*
 * Runs the dongas tab, which owns two sub-page view models and switches between them through a
 * ListCollectionView. Each switch tells the page being left that it was left, then loads the page
 * now shown. The two report commands start four queries at once (occupancy, dongas, rent and
 * employees) and join the results in GetOverview. They pass the joined rows to DongasReporter and
 * open the PDF path it returns with the shell. Report failures are caught inside the async void
 * handlers and shown in Message instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using GalviVan.Employees;
using GalviVan.UI;
using Prism.Commands;
using Yummy.App;
using Yummy.Employees;
using Yummy.Logging;
using Yummy.Reporter.Dongas;
using Yummy.Types;

namespace ZensaRix.People
{
    /// <summary>
    /// The dongas (worker accommodation) tab of the people screen: who lives where, and the dongas
    /// themselves, as two sub-pages. Loading the tab loads the sub-page shown. The overview and
    /// rent audit reports are made as PDFs in the output folder.
    /// </summary>
    public class DongasPageViewModel : NavigationViewModelBase, IPeoplePage
    {
        private readonly IEmployeeClient employeeQuery;
        private readonly DongasWebQuery dongasQuery;
        private readonly ILoggerFacade logger;
        private readonly FarmAppSettings farmApp;

        public DongasPageViewModel(IMessageStream messageStream, IEmployeeClient employeeQuery, DongasWebQuery dongasQuery,
                                   ILoggerFacade logger, IAppConfig config, FarmAppSettings farmApp)
        {
            Title = "Dongas";
            this.employeeQuery = employeeQuery;
            this.dongasQuery = dongasQuery;
            this.logger = logger;
            this.farmApp = farmApp;
            OverviewReportCommand = new DelegateCommand(ExecuteOverviewReport);
            AuditReportCommand = new DelegateCommand(ExecuteAuditReport);
            Occupancy = new DongasOccupancyViewModel(messageStream, employeeQuery, dongasQuery);
            Management = new DongasManagementViewModel(messageStream, dongasQuery, employeeQuery);
            // A new ListCollectionView starts with its first item as current, so Occupancy is the
            // sub-page shown until the user switches.
            SubPages = new ListCollectionView(new List<NavigationViewModelBase> { Occupancy, Management });
            // CurrentChanging fires before the current item moves, so CurrentItem here is still
            // the sub-page being left, and that page is the one told it was left.
            SubPages.CurrentChanging += (s, e) => (SubPages.CurrentItem as INavigationAware)?.OnNavigatedFrom();
            // CurrentChanged fires after the move, so LoadAsync sees the new sub-page. The handler
            // is an async void lambda, so nothing awaits or observes the load.
            SubPages.CurrentChanged += async (s, e) => await LoadAsync();
        }

        public DongasOccupancyViewModel Occupancy { get; }
        public DongasManagementViewModel Management { get; }
        public ListCollectionView SubPages { get; }
        public DelegateCommand OverviewReportCommand { get; }
        public DelegateCommand AuditReportCommand { get; }

        private string message;
        public string Message { get => message; set { message = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Occupancy records joined to their employee, donga and rent owing; records whose employee
        /// or donga is not found are left out.
        /// </summary>
        private async Task<List<ExtendedDongaOccupancyViewModel>> GetOverview()
        {
            var occupancyTask = dongasQuery.GetDongasOccupancyOverviewAsync();
            var dongasTask = dongasQuery.GetDongasAsync();
            var rentTask = dongasQuery.GetCurrentRentInfoAsync();
            var employeesTask = employeeQuery.GetAllAsync();
            // The four queries run at the same time. If any of them fails, WhenAll throws, and the
            // report handler's catch puts the error in Message. The awaits below only read results
            // that have already finished.
            await Task.WhenAll(occupancyTask, dongasTask, rentTask, employeesTask);
            var employees = (await employeesTask).ToList();
            var dongas = await dongasTask;
            var rent = await rentTask;
            var overview = new List<ExtendedDongaOccupancyViewModel>();
            foreach (var o in await occupancyTask)
            {
                var employee = employees.FirstOrDefault(a => a.EmployeeId == o.EmployeeId);
                var donga = dongas.FirstOrDefault(a => a.DongaId == o.DongaId);
                // Rent is optional: an employee with no rent record still gets a row, and
                // AmountOwing is passed as null. A missing employee or donga drops the row.
                if (employee != null && donga != null)
                    overview.Add(new ExtendedDongaOccupancyViewModel(employee, o, donga, rent.FirstOrDefault(a => a.EmployeeId == o.EmployeeId)?.AmountOwing));
            }
            return overview;
        }

        private async void ExecuteOverviewReport()
        {
            Message = "Making the dongas overview...";
            try
            {
                // A new reporter is made for each report, writing into the output folder from the
                // farm settings.
                var reporter = await DongasReporter.Create(farmApp.OutputFolder, logger);
                // GenerateOverviewPDF returns the path of the file it wrote, and open reports that
                // path and launches it.
                open(await reporter.GenerateOverviewPDF(await GetOverview()));
            }
            catch (Exception ex)
            {
                // These handlers are async void, so an exception not caught here would not reach
                // any caller. It is shown instead.
                Message = ex.Message;
            }
        }

        /// <summary>
        /// One weekly rent audit for each employee living in a donga now.
        /// </summary>
        private async void ExecuteAuditReport()
        {
            Message = "Making the rent audit...";
            try
            {
                var audits = new List<RentAuditReport>();
                // UnassignedAt null marks a current occupant. Each occupant's rent audit is
                // fetched one after another, so the wait grows with the number of occupants.
                foreach (var o in (await GetOverview()).Where(a => a.UnassignedAt == null))
                    audits.Add(new RentAuditReport(o.EmployeeId, o.DisplayName, o.KeyIssuedOn, o.KeyReturnedOn, o.WeeklyRent,
                        await dongasQuery.GetWeeklyRentAudit(o.EmployeeId)));
                var reporter = await DongasReporter.Create(farmApp.OutputFolder, logger);
                open(await reporter.GenerateAuditPDF(audits));
            }
            catch (Exception ex)
            {
                Message = ex.Message;
            }
        }

        private void open(string file)
        {
            // The path is shown before launching. If the launch fails, the error replaces this
            // message even though the file has already been saved.
            Message = "Report saved to " + file;
            try
            {
                // UseShellExecute true opens the document in the program registered for its file
                // type rather than treating the path as a program to run.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Message = ex.Message;
            }
        }

        public async Task LoadAsync()
        {
            // Only the sub-page now shown is loaded. The other one is loaded when a switch makes
            // it current.
            if (SubPages.CurrentItem == Occupancy)
                await Occupancy.LoadAsync();
            else if (SubPages.CurrentItem == Management)
                Management.LoadAsync();
        }

        public override void OnNavigatedFrom()
        {
            // Leaving the whole tab also tells the shown sub-page that it was left, the same as a
            // sub-page switch does.
            base.OnNavigatedFrom();
            (SubPages.CurrentItem as INavigationAware)?.OnNavigatedFrom();
        }
    }
}
