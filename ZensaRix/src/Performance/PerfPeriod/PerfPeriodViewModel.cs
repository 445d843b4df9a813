/*
 * Collects the performance records of every session on every day of the chosen period and groups
 * them by employee. Each group is shown as one PerfWorkerPay, paid under HortAward2022. Loading
 * starts either from RunQuery, which sets a week, or from any period change that PeriodVM raises,
 * and both paths end in Load. Export hands the current Workers to a PeriodPerfReporter and opens
 * the file it produces.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GalviVan.Performance;
using GalviVan.UI;
using Yummy.App;
using Yummy.Contractors;
using Yummy.Performance;
using Yummy.Types;
using Yummy.Work;
using ZensaRix.CommonViews;

namespace ZensaRix.Performance.PerfPeriod
{
    /// <summary>
    /// Performance over a period: every session of each day in the period, each worker's records
    /// joined into one period worker (PerfWorkerPeriod) and paid by the award; exported through
    /// the period reporter.
    /// </summary>
    public class PerfPeriodViewModel : NavigationViewModelBase, ILoadByDate
    {
        private readonly ISessionQuery sessionQuery;
        private readonly FarmAppSettings farmApp;
        private string message;

        public PerfPeriodViewModel(string title, IMessageStream messageStream, FarmAppSettings farmApp, IAppSettingsQuery settingsQuery,
            ISessionQuery sessionQuery, IActivityQuery activityQuery, IContractorQuery contractorQuery, LightSessionWebQuery lightSessionQuery)
        {
            Title = title;
            this.sessionQuery = sessionQuery;
            this.farmApp = farmApp;
            PeriodVM = new PeriodViewModel { Add24HoursToEndTime = false };
            // Each period change reloads the whole period from scratch through Load.
            PeriodVM.PeriodChanged.Subscribe(async p => await Load(p.from, p.to));
            ExportCommand = new DelegateCommand<string>(ExecuteExport);
        }

        public PeriodViewModel PeriodVM { get; }
        public ObservableCollection<PerfWorkerPay> Workers { get; } = new();
        public DelegateCommand<string> ExportCommand { get; }
        public string Message { get => message; private set { message = value; OnPropertyChanged(nameof(Message)); } }

        /// <summary>Loads the week of the given date, as the other period pages start.</summary>
        public Task RunQuery(DateTime date)
        {
            var week = YummyWeek.FromDate(date);
            // A week starting on day D covers D through D+6, so Load walks seven days.
            PeriodVM.SetPeriod(week.Date, week.Date.AddDays(6));
            return Load(PeriodVM.FromDate, PeriodVM.ToDate);
        }

        private async Task Load(DateTime from, DateTime to)
        {
            PeriodVM.IsWorking = true;
            Message = "loading...";
            var perfs = new List<IPerfWorker>();
            // Both end dates are included. Each day costs one sessions query plus one data query
            // per session.
            for (var day = from.Date; day <= to.Date; day = day.AddDays(1))
            {
                var sessions = await sessionQuery.GetSessionsAsync(day);
                // A failed day or session is skipped and its message kept, so one failure does not
                // stop the rest of the period. A later failure overwrites an earlier message.
                if (!sessions.Success) { Message = sessions.Message; continue; }
                foreach (var session in sessions.Result)
                {
                    var data = await sessionQuery.GetSessionDataAsync(session.GetVars());
                    if (!data.Success) { Message = data.Message; continue; }
                    // Each record is given its session before it is pooled with records from other
                    // days.
                    foreach (var perf in data.Result) { perf.SetSession(session); perfs.Add(perf); }
                }
            }
            var payCalc = new HortAward2022();
            Workers.Clear();
            // All records of one employee, across days and sessions, form one period worker; for
            // example, six records for one employee give one row.
            foreach (var g in perfs.GroupBy(p => p.EmployeeId))
                Workers.Add(new PerfWorkerPay(new PerfWorkerPeriod(g), payCalc));
            // Only the placeholder text is cleared, so an error message set during the loop stays
            // shown.
            if (Message == "loading...") Message = null;
            PeriodVM.IsWorking = false;
        }

        private async void ExecuteExport(string reportName)
        {
            var reporter = await PeriodPerfReporter.Create(farmApp.OutputFolder, farmApp.Logger);
            reporter.SetPeriod(PeriodVM.DateRange);
            // The file name joins the title, the report name and the period start as yyyy-MM-dd.
            var file = await reporter.RunReport(reportName, Workers, $"{Title} {reportName} {PeriodVM.FromDate:yyyy-MM-dd}");
            // A null file means nothing is opened; otherwise the shell opens the file with its
            // associated program.
            if (file != null)
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file) { UseShellExecute = true });
        }
    }
}
