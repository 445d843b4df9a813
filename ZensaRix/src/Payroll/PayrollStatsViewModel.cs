/*
 * Sums payslips per employer for the range chosen in PeriodVM, starting with last week on the
 * first visit. Each period change reruns the query, which reads the payslips and contractor names
 * and adds one EmployerPayStats per employer. Export reads the payslips' year-to-date figures with
 * their lookups, builds per-employee stats, writes them as a CSV and opens the file. The query and
 * the export share PeriodVM.IsWorking, so neither starts while the other runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using GalviVan.UI;
using Yummy.App;
using Yummy.Central;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.List;
using Yummy.Payroll;
using Yummy.Reporter.Payroll;
using Yummy.Types;
using Yummy.Work;
using ZensaRix.CommonViews;

namespace ZensaRix.Payroll
{
    /// <summary>
    /// Payroll stats page: per employer, the payslips of the chosen period summed up (employees,
    /// worked and paid hours, gross, tax, super, net and gross per paid hour).
    /// </summary>
    public class PayrollStatsViewModel : NavigationViewModelBase
    {
        public record EmployerPayStats(string Employer, int Payslips, int Employees, decimal WorkedHours, decimal PaidHours,
                                       decimal Gross, decimal Tax, decimal Super, decimal Net)
        {
            /// <summary>
            /// Zero when no hours were paid, which avoids dividing by zero. Otherwise it is rounded
            /// to cents: 1234.50 over 40 hours is 30.8625, giving 30.86. Math.Round rounds exact
            /// halves to the even cent.
            /// </summary>
            public decimal GrossPerPaidHour => PaidHours == 0 ? 0 : Math.Round(Gross / PaidHours, 2);
        }

        private readonly IPayslipQuery payslipQuery;
        private readonly IContractorQuery contractorQuery;
        private readonly IActivityQuery activityQuery;
        private readonly ILocationQuery locationQuery;
        private readonly IDivisionQuery divisionQuery;
        private readonly FarmAppSettings farmApp;
        private bool hasBegun;

        public PayrollStatsViewModel(IPayslipQuery payslipQuery, IActivityQuery activityQuery, IContractorQuery contractorQuery,
                                     ILocationQuery locationQuery, IEmployeeClient employeeQuery, IMessageStream messageStream,
                                     FarmAppSettings farmApp, IDivisionQuery divisionQuery, IOrgConfigQuery orgConfigQuery)
        {
            Title = "Stats";
            this.payslipQuery = payslipQuery;
            this.contractorQuery = contractorQuery;
            this.activityQuery = activityQuery;
            this.locationQuery = locationQuery;
            this.divisionQuery = divisionQuery;
            this.farmApp = farmApp;
            PeriodVM = new PeriodViewModel { Add24HoursToEndTime = false, ShowDay = false, ShowMonth = true, ShowQuarter = true };
            PeriodVM.PeriodChanged.Subscribe(p => runQuery(p.from, p.to));
            ExportCommand = new DelegateCommand(ExecuteExport);
        }

        public PeriodViewModel PeriodVM { get; }
        public DelegateCommand ExportCommand { get; }
        public ObservableCollection<EmployerPayStats> Stats { get; } = new ObservableCollection<EmployerPayStats>();

        private string message;
        public string Message { get => message; set { message = value; RaisePropertyChanged(); } }

        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            if (hasBegun)
                return;
            hasBegun = true;
            // Last week runs from its start date over seven days, so the end date is six days
            // later.
            var week = YummyWeek.FromDate(DateTime.Today).GetLastWeek();
            PeriodVM.SetPeriod(week.Date, week.Date.AddDays(6));
            runQuery(PeriodVM.FromDate, PeriodVM.ToDate);
        }

        private async void runQuery(DateTime from, DateTime to)
        {
            // Returns at once while a query or an export runs; the flag is set before the first
            // await.
            if (PeriodVM.IsWorking)
                return;
            PeriodVM.IsWorking = true;
            Stats.Clear();
            try
            {
                var payslips = await payslipQuery.GetPayslips(from, to);
                // A failed payslip query shows its message and leaves Stats empty.
                if (!payslips.Success)
                    Message = payslips.Message;
                else
                {
                    // ToDictionary throws on a repeated contractor id, which ends in the catch.
                    var names = (await contractorQuery.GetAllAsync()).ToDictionary(c => c.Id, c => c.ContractorName);
                    // Employers are ordered by name. An id with no contractor sorts by a null
                    // name, which comes first, and shows its id instead. Employees counts each
                    // person once, even with several payslips in the period.
                    foreach (var g in payslips.Result.GroupBy(p => p.ContractorId).OrderBy(g => names.GetValueOrDefault(g.Key)))
                        Stats.Add(new EmployerPayStats(names.GetValueOrDefault(g.Key, g.Key.ToString()), g.Count(),
                            g.Select(p => p.EmployeeId).Distinct().Count(),
                            g.Sum(p => Payslip.GetWorkedHours(p.PayslipItems)), g.Sum(p => Payslip.GetPaidHours(p.PayslipItems)),
                            g.Sum(p => p.GrossPayAmount), g.Sum(p => p.TaxAmount), g.Sum(p => p.SuperPayableAmount), g.Sum(p => p.NetPayAmount)));
                    // The count covers all payslips, across every employer.
                    Message = $"{payslips.Result.Count} payslips {from:d} to {to:d}";
                }
            }
            catch (Exception ex)
            {
                farmApp.Logger?.Log(ex.Message, Yummy.Logging.Category.Exception);
                Message = ex.Message;
            }
            PeriodVM.IsWorking = false;
        }

        /// <summary>
        /// Writes the employee pay stats of the period (one row per employee, a column per activity
        /// and per non-wage item type) as a CSV with PayStatsReporter, and opens it.
        /// </summary>
        private async void ExecuteExport()
        {
            if (PeriodVM.IsWorking)
                return;
            PeriodVM.IsWorking = true;
            Message = "Exporting...";
            try
            {
                DateTime from = PeriodVM.FromDate, to = PeriodVM.ToDate;
                // The six reads start together and are awaited as one. If any of them throws,
                // WhenAll throws and the catch shows the message.
                var contractors = contractorQuery.GetAllAsync();
                var activities = activityQuery.GetAllAsync();
                var locations = locationQuery.GetAllAsync();
                var divisions = divisionQuery.GetAllAsync();
                var itemTypes = payslipQuery.GetPayslipItemTypes();
                var payslips = payslipQuery.GetPayslipYtds(from, to);
                await Task.WhenAll(contractors, activities, locations, divisions, itemTypes, payslips);
                // When both reads failed, the payslip failure is the one reported.
                if (payslips.Result.FailedOrNull || itemTypes.Result.FailedOrNull)
                    Message = payslips.Result.FailedOrNull ? payslips.Result.Message : itemTypes.Result.Message;
                else
                {
                    var slips = payslips.Result.Result.Select(p => PayslipDisplayViewModel.FromPayslip(p, contractors.Result, itemTypes.Result.Result,
                                                                activities.Result, locations.Result, divisions.Result)).ToList();
                    // Ordered by employer name, then employee id, which sets the order of the CSV
                    // rows.
                    var stats = EmployeePayStat.StatsByEmployee(slips).OrderBy(a => a.EmployerName).ThenBy(a => a.EmployeeId).ToList();
                    // The reporter is given the app's output folder. The file name carries the
                    // period's dates as year-month-day.
                    var reporter = await PayStatsReporter.Create(farmApp.OutputFolder, farmApp.Logger);
                    var file = await reporter.EmployeeStatsCSV(stats, $"Employee pay stats {from:yyyy-MM-dd} {to:yyyy-MM-dd}.csv");
                    Message = $"{stats.Count} employees exported to {file}";
                    var info = new System.Diagnostics.ProcessStartInfo(file);
                    // Shell execute opens the CSV with the program associated with it, instead of
                    // trying to run the file.
                    info.UseShellExecute = true;
                    System.Diagnostics.Process.Start(info);
                }
            }
            catch (Exception ex)
            {
                farmApp.Logger?.Log(ex.Message, Yummy.Logging.Category.Exception);
                Message = ex.Message;
            }
            // Released after success and after a caught error, so queries can run again.
            PeriodVM.IsWorking = false;
        }
    }
}
