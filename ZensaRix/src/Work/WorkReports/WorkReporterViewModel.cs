/*
 * Drives the work report page. The user picks a work source in WorkSourcesCV and a period in
 * PeriodVM. RunQueryCommand then fetches that source's work detail along with divisions,
 * locations, employees, activities and contractors, runs the details through
 * WorkDetails.CollapseLocation and CollapseActivity, writes a column CSV with ReportWork and opens
 * it through the shell. IsLoading disables the command while a query runs, and Message shows
 * progress or the error text. On the first navigation the period is set to today.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Data;
using Dorrafen.Report.Wpf;
using Prism.Commands;
using Yummy.App;
using GalviVan.UI;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.List;
using Yummy.Serialisation;
using Yummy.Types;
using Yummy.Work;
using ZensaRix.CommonViews;

namespace ZensaRix.Work.WorkReports
{
    public class WorkReporterViewModel : NavigationViewModelBase
	{
        private readonly IMessageStream messageStream;
        private readonly FarmAppSettings appSettings;
        private readonly IAppConfig localUserConfig;
        private readonly IDivisionQuery divisionQuery;
        private readonly ILocationQuery locationQuery;
        private readonly IEmployeeQuery employeeQuery;
        private readonly IActivityQuery activityQuery;
        private readonly IContractorQuery contractorQuery;

        private readonly PeriodViewModel periodVM;
        private readonly IYummySerializer serializer;
        private bool hasBegun;
        private ObservableCollection<IWorkSource> workSources;
        private bool isLoading;
        private string? message;

		/// <summary>
		/// Sets up only the period, the command and the serializer. The dependency fields and
		/// WorkSourcesCV stay null, and the command has no can-execute check here.
		/// </summary>
		public WorkReporterViewModel()
		{
            periodVM = new PeriodViewModel();
            RunQueryCommand = new DelegateCommand(RunQuery);
            serializer = Yummy.Serialisation.Utils.GetSerializer(SerializationMethod.Protoc);
        }

        public WorkReporterViewModel(IEnumerable<IWorkSource> workSources, 
            IMessageStream messageStream, 
            FarmAppSettings appSettings, 
            IDivisionQuery divisionQuery, 
            ILocationQuery locationQuery, 
            IEmployeeQuery employeeQuery, 
            IActivityQuery activityQuery, 
            IContractorQuery contractorQuery)
        {
            this.workSources = new ObservableCollection<IWorkSource>(workSources);
            this.messageStream = messageStream;
            this.appSettings = appSettings;
            localUserConfig = appSettings.LocalConfig;
            this.divisionQuery = divisionQuery;
            this.locationQuery = locationQuery;
            this.employeeQuery = employeeQuery;
            this.activityQuery = activityQuery;
            this.contractorQuery = contractorQuery;

            // CanRunQuery depends only on IsLoading, whose setter makes the command re-query it.
            RunQueryCommand = new DelegateCommand(RunQuery, CanRunQuery);

            periodVM = new PeriodViewModel();
            serializer = Yummy.Serialisation.Utils.GetSerializer(SerializationMethod.Protoc);

            // The view's current item is the source RunQuery reports on.
            WorkSourcesCV = new ListCollectionView(this.workSources);
        }

        public PeriodViewModel PeriodVM { get => periodVM; }

        public bool IsLoading 
        {
            get => isLoading;
            set
            {
                isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
                // Re-evaluated on every change, so the command is disabled for the whole query and
                // enabled again afterwards.
                RunQueryCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Raises no notification and is read only when a query starts. False makes the source
        /// collapse rates.
        /// </summary>
        public bool IncludeRate {  get; set; }
        public string? Message {
            get => message;
            set
            {
                message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public ListCollectionView WorkSourcesCV {  get; private set; }

        public DelegateCommand RunQueryCommand {  get; private set; }

        private bool CanRunQuery()
        {
            return !IsLoading;
        }

        /// <summary>
        /// Returns without changing any state when no source is selected. Exceptions from the try
        /// block end up in Message, and IsLoading is reset on both the success and the error path.
        /// </summary>
        private async void RunQuery()
        {
            if (WorkSourcesCV.CurrentItem is not IWorkSource source) { return; }

            Message = "Loading...";

            IsLoading = true;

            // Period and output folder are captured before the first await, so the report uses the
            // values in place at the moment of the click.
            var range = periodVM.DateRange;
            var fromDate = periodVM.FromDate;
            var toDate = periodVM.ToDate;
            var reportFolder = appSettings.OutputFolder;

            try
            {
                // Period and employee are not collapsed, so the detail stays per day and per
                // employee. collapseRate is the inverse of IncludeRate.
                var queryTask = source.GetWorkDetail(range, collapsePeriod: false, collapseEmployeeId: false, collapseRate: IncludeRate == false);

                var divTask = divisionQuery.GetAllAsync();
                var locTask = locationQuery.GetAllAsync();
                var empTask = employeeQuery.GetAllAsync();
                var actTask = activityQuery.GetAllAsync();
                var conTask = contractorQuery.GetAllAsync();

                // All lookups start before any await, so they run concurrently. The contractor
                // task is awaited on its own below. A fault in any awaited task reaches the catch
                // block.
                await Task.WhenAll(queryTask, divTask, locTask, empTask, actTask);

                var workDetails = await queryTask;
                await divTask;
                var locations = await locTask;
                var employees = await empTask;
                var activities = await actTask;

                var contractors = await conTask;

                // Location is collapsed before activity, and both happen before the CSV columns
                // are built from the result.
                workDetails = WorkDetails.CollapseLocation(workDetails);
                workDetails = WorkDetails.CollapseActivity(workDetails);

                // The file name is "Report", the source name, and the from and to dates as
                // yyyyMMdd joined by a hyphen, with a .csv extension.
                var defaultOutputFilename = $"Report {source.Name} {fromDate:yyyyMMdd}-{toDate:yyyyMMdd}.csv";
                var outputFilePath = await ReportWork.WorkDetailToColumnsCSV(workDetails, locations, employees, activities, contractors, defaultOutputFilename, reportFolder);
                // UseShellExecute opens the CSV with the application associated with its file
                // type.
                Process.Start(new ProcessStartInfo(outputFilePath) { UseShellExecute = true });
                Message = null;
            }
            catch (Exception e)
            {
                // The error text replaces "Loading..." and stays until the next run.
                Message = $"Error: {e.Message}";
            }

            IsLoading = false;
        }

        public override string Title => "Work reports 2";

        /// <summary>
        /// Only the first visit sets the period to today, and only when PeriodVM is not already
        /// working. Later visits keep whatever period was chosen.
        /// </summary>
        public override async void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            if (!hasBegun)
            {
                hasBegun = true;
                if (!periodVM.IsWorking) { periodVM.SetPeriod(DateTime.Today, DateTime.Today); }
            }
        }
    }
}
