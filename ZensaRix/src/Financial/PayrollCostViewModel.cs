/*
 * Lists payroll costs per pay period for the range chosen in PeriodVM, which offers months and
 * quarters only. The first visit sets last month and queries it; after that, each period change
 * starts a new query. Each query reads the contractor names and the cost rows, makes one
 * PayrollCostRow per cost row with its name resolved, and puts the total of all rows in Message.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalviVan.Payroll;
using GalviVan.UI;
using Yummy.Central;
using Yummy.Contractors;
using Yummy.List;
using Yummy.Payroll;
using ZensaRix.CommonViews;

namespace ZensaRix.Financial
{
    /// <summary>
    /// Wage cost page: the payroll costs of each pay period in the chosen months, one row per
    /// employer (or activity) and period, with the gross wages, the other costs and their total.
    /// </summary>
    public class PayrollCostViewModel : NavigationViewModelBase
    {
        /// <summary>
        /// Total adds the gross and other costs; for example, Gross 1000 and Other 150 give 1150.
        /// </summary>
        public record PayrollCostRow(string Name, string ReportType, DateTime FirstDay, DateTime LastDay, decimal Gross, decimal Other)
        {
            public decimal Total => Gross + Other;
        }

        private readonly PayrollCostWebQuery payrollCostQuery;
        private readonly IContractorQuery contractorQuery;
        private readonly Organisation organisation;
        /// <summary>
        /// Set on the first visit, so later visits keep the chosen period and rows.
        /// </summary>
        private bool hasBegun;

        public PayrollCostViewModel(PayrollCostWebQuery payrollCostQuery, IContractorQuery contractorQuery, ILocationQuery locationQuery,
                                    Organisation organisation)
        {
            Title = "Wage Costs";
            this.payrollCostQuery = payrollCostQuery;
            this.contractorQuery = contractorQuery;
            this.organisation = organisation;
            PeriodVM = new PeriodViewModel { Add24HoursToEndTime = false, ShowDay = false, ShowWeek = false, ShowMonth = true, ShowQuarter = true };
            PeriodVM.PeriodChanged.Subscribe(p => runQuery(p.from, p.to));
        }

        public PeriodViewModel PeriodVM { get; }
        public ObservableCollection<PayrollCostRow> Costs { get; } = new ObservableCollection<PayrollCostRow>();

        private string message;
        public string Message { get => message; set { message = value; RaisePropertyChanged(); } }

        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            if (hasBegun)
                return;
            hasBegun = true;
            // Takes the first of this month and steps back one month. In January, AddMonths rolls
            // back to December of the previous year.
            var month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
            // The end is the day before the next month's first day, so month lengths need no
            // special handling.
            PeriodVM.SetPeriod(month, month.AddMonths(1).AddDays(-1));
            runQuery(PeriodVM.FromDate, PeriodVM.ToDate);
        }

        private async void runQuery(DateTime from, DateTime to)
        {
            // Returns at once while a query runs. The flag is set before the first await, so a
            // period change during a query is dropped rather than queued.
            if (PeriodVM.IsWorking)
                return;
            PeriodVM.IsWorking = true;
            Costs.Clear();
            try
            {
                // ToDictionary throws on a repeated contractor id, which ends in the catch with
                // its message shown.
                var names = (await contractorQuery.GetAllAsync()).ToDictionary(c => c.Id, c => c.ContractorName);
                var costs = await payrollCostQuery.GetPayPeriodsAsync(from, to);
                foreach (var c in costs.OrderBy(c => c.FirstDay).ThenBy(c => c.ReportType).ThenBy(c => c.EntityId))
                {
                    // Activity rows carry an activity id, so the id itself is shown. Other rows
                    // show the contractor's name, or the id when the contractor is unknown.
                    var name = c.ReportType == PayrollCosts.ReportTypeActivity ? c.EntityId.ToString()
                             : names.GetValueOrDefault(c.EntityId, c.EntityId.ToString());
                    Costs.Add(new PayrollCostRow(name, c.ReportType, c.FirstDay, c.LastDay,
                                                 c.GetGrossCosts().Sum(a => a.Cost), c.GetNonGrossCosts().Sum(a => a.Cost)));
                }
                // Sums every row's Total in the local currency format. If organisation is null,
                // the name is left blank.
                Message = $"{organisation?.Name} wage costs {from:d} to {to:d}: {Costs.Sum(a => a.Total):C}";
            }
            catch (Exception ex)
            {
                Message = ex.Message;
            }
            PeriodVM.IsWorking = false;
        }
    }
}
