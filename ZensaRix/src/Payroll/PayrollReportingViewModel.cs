/*
 * A WPF view model for payroll reporting: the user picks a period and an employer, payslip YTD
 * records for that range are loaded into slips, and a report from ReportMachine is either
 * previewed in a FlowDocumentScrollViewer or written to a file and opened. A period change
 * (onPeriodChanged) or an employer change (ContractorList_CurrentChanged) leads to runQuery.
 * runQuery uses periodVM.IsWorking as a busy flag, loads the lookup lists once, then loads slips
 * and the GST and super rates together. OnNavigatedTo must run first, because runQuery does
 * nothing until hasBegun is set. Printing works only after a successful preview, since only the
 * preview sets printDocument.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using Prism.Commands;
using Yummy.App;
using GalviVan.UI;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.List;
using Yummy.Logging;
using Yummy.Payroll;
using Yummy.Reporter;
using Yummy.Types;
using Yummy.WpfShell.Reports;
using Yummy.Work;
using Yummy.Central;
using ZensaRix.Printing;

namespace ZensaRix.Payroll
{
	public class PayrollReportingViewModel : NavigationViewModelBase
	{
		#region Constructors && Initialisation

		/// <summary>
		/// Only periodVM is created here; the services, collections and commands stay null, so the
		/// query and command methods can't run on an instance built this way.
		/// </summary>
		public PayrollReportingViewModel()
		{
			this.periodVM = new CommonViews.PeriodViewModel();
		}

		public PayrollReportingViewModel(
			IPayslipQuery payslipQuery,
			IPayItemQuery payitemQuery,
			IActivityQuery activityQuery,
			IContractorQuery contractorQuery,
			ILocationQuery locq,
			IEmployeeQuery employeeQuery,
			Yummy.Types.IMessageStream messageStream,
			FarmAppSettings appSettings,
			IDivisionQuery divisionQuery,
			IOrgConfigQuery orgConfigQuery)
		{
			Title = "Reporting";

			this.payslipQuery = payslipQuery;
			this.payitemQuery = payitemQuery;
			this.activityQuery = activityQuery;
			this.contractorQuery = contractorQuery;
			this.locationQuery = locq;
			this.employeeQuery = employeeQuery;
			this.appSettings = appSettings;
			this.logger = appSettings.Logger;
			this.messageStream = messageStream;
			this.divisionQuery = divisionQuery;
			this.orgConfigQuery = orgConfigQuery;

			settingsQuery = appSettings.AppSettingsQuery;

			// activities, allActivities and contractors are created empty here and filled once by
			// loadLists.
			activities = new ObservableCollection<TimesheetActivity>();
			allActivities = new ObservableCollection<TimesheetActivity>();
			contractors = new ObservableCollection<Contractor>();
			ContractorList = new ListCollectionView(contractors);
			ContractorList.IsLiveFiltering = true;

			// Keeps contractors active within six months before the period start, plus the "All"
			// placeholder. For example, a period starting in July keeps contractors last active in
			// January or later. contractors is still empty here, so the filter is not evaluated
			// before periodVM is assigned below.
			ContractorList.Filter = (a) =>
			{
				return (a as Contractor).LastActive >= periodVM.FromDate.AddMonths(-6) ||
					(a as Contractor).ContractorName == "All";
			};
			// Selecting a different employer reruns the query for the current period.
			ContractorList.CurrentChanged += ContractorList_CurrentChanged;

			periodVM = new CommonViews.PeriodViewModel();
			periodVM.Add24HoursToEndTime = false;
			periodVM.ShowDay = false;
			periodVM.ShowMonth = true;
			periodVM.ShowQuarter = true;
			// onPeriodChanged stores the new range in startTime and endTime, then goes through
			// filterChanged to runQuery.
			periodVM.PeriodChanged.Subscribe(onPeriodChanged);

			// Both report commands are disabled while a query runs; raise() makes WPF check them
			// again.
			ReportSelectedCommand = new DelegateCommand<object>(ExecuteSelected, CanExecuteReport);
			DoReportCommand = new DelegateCommand<object>(ExecuteDoReport, CanExecuteReport);
			ChoosePrinterCommand = new DelegateCommand(ExecuteChoosePrinter);
		}

		/// <summary>
		/// Employer changed.
		/// </summary>
		private async void ContractorList_CurrentChanged(object sender, EventArgs e)
		{
			// The range is read from periodVM, not from the event, so the query always uses the
			// period currently shown.
			var range = periodVM.DateRange;
			startTime = range.StartDate;
			endTime = range.EndDate;

			// null means all contractors; an Id restricts the payslips to that employer.
			var contractorId = readContractorFilter();

			await runQuery(startTime, endTime, contractorId);
		}

		#endregion

		#region Declarations

		/// <summary>
		/// The same key is passed to every RegularPrinter created in this class, including the
		/// static PrintAsync.
		/// </summary>
		public const string PrinterKey = "PayrollPrinter";

		// ##### Services #####
		private readonly Yummy.Types.IMessageStream messageStream;
		private readonly IPayslipQuery payslipQuery;
		private readonly IPayItemQuery payitemQuery;
		private readonly IContractorQuery contractorQuery;
		private readonly ILocationQuery locationQuery;
		private readonly IDivisionQuery divisionQuery;
		private readonly IActivityQuery activityQuery;
		private readonly IEmployeeQuery employeeQuery;
		private readonly IOrgConfigQuery orgConfigQuery;

		private readonly ILoggerFacade logger;
		private readonly IAppSettingsQuery settingsQuery;
		private readonly FarmAppSettings appSettings;

		// ##### Fields #####

		private ObservableCollection<TimesheetActivity> activities;
		private ObservableCollection<TimesheetActivity> allActivities;
		private ObservableCollection<Contractor> contractors;
		private PayslipItemType[] itemTypes;
		private Location[] allLocations;
		private Division[] allDivisions;
		private EmployeeSummary[] employees;
		/// <summary>
		/// Payslips for the current period and filter. runQuery and loadStats clear it before
		/// refilling it, and every report is run over it.
		/// </summary>
		private readonly List<PayslipDisplayViewModel> slips = new();

		// stats
		private decimal gstRate = 0.1m;
		private decimal superRate = 11.0m;

		private CommonViews.PeriodViewModel periodVM;

		private FMSAppSettings settings;

		private bool hasStarted = false;

		/// <summary>
		/// Set once in OnNavigatedTo; until then runQuery returns without doing anything.
		/// </summary>
		private bool hasBegun = false;
		/// <summary>
		/// Guards the check-and-set of periodVM.IsWorking so only one query runs at a time.
		/// </summary>
		private object lockObj = new object();

		private ReportMachine machine;

		/// <summary>
		/// The period currently wanted. Queries still running compare their own dates against these
		/// fields to notice that the period changed while they waited.
		/// </summary>
		private DateTime startTime = DateTime.MinValue;
		private DateTime endTime = DateTime.MinValue;

		private string message;
		public string Message
		{
			get { return message; }
			set
			{
				message = value;
				OnPropertyChanged(nameof(Message));
				OnPropertyChanged(nameof(HasMessage));
			}
		}

		/// <summary>
		/// The Message setter raises this property too, because it depends only on message.
		/// </summary>
		public bool HasMessage => !string.IsNullOrEmpty(message);

		public bool IsWorking => periodVM.IsWorking;

		private bool goFaster;
		public bool GoFaster { get { return goFaster; } set { goFaster = value; OnPropertyChanged(nameof(GoFaster)); } }

		/// <summary>
		/// A second FlowDocument built from the same report stream as the preview. It is null until
		/// a preview succeeds and is reset after every query.
		/// </summary>
		private FlowDocument printDocument;

		// ##### paging #####
		public CommonViews.PeriodViewModel PeriodVM
		{
			get
			{
				return periodVM;
			}
		}

		// ##### Property lists #####	
		public ListCollectionView ContractorList { get; private set; }

		// ##### properties #####
		public int PayslipCount => slips.Count;
		public ObservableCollection<ITalredexPayslipsReport> FullPayslipReports { get; private set; }
		public ObservableCollection<ITalredexEmployerPayslipsReport> EmployerReports { get; private set; }
		public ObservableCollection<ITalredexPayslipsReport> PayslipsReports { get; private set; }
		public FlowDocumentScrollViewer FlowReportViewer { get; private set; }

		private ITalredexReport selectedReport;
		public ITalredexReport SelectedReport
		{
			get
			{
				return selectedReport;
			}
			private set
			{
				selectedReport = value;
				RaisePropertyChanged(nameof(SelectedReport));
			}
		}

		// ##### Commands #####
		public DelegateCommand<object> ReportSelectedCommand { get; private set; }
		public DelegateCommand<object> DoReportCommand { get; private set; }
		public DelegateCommand ChoosePrinterCommand { get; private set; }

		#endregion

		#region Logic

		private bool CanExecuteReport(object arg)
		{
			return !periodVM.IsWorking;
		}

		/// Execute select report command 
		private async void ExecuteSelected(object arg)
		{
			// Arguments that are not reports are ignored.
			var selected = arg as ITalredexReport;
			if (selected == null)
				return;

			SelectedReport = selected;
			// Cleared before the report runs, so printing can't pick up the previous report while
			// the new one is being built.
			printDocument = null;
			raise();

			if (arg is ITalredexEmployerPayslipsReport prep1)
			{
				var employer = ContractorList.CurrentItem as Contractor;
				// Id -1 is the "All" placeholder added by loadLists, so a single employer must be
				// chosen for employer reports.
				if (employer == null || employer.Id == -1)
				{
					FlowReportViewer = new FlowDocumentScrollViewer();
					FlowReportViewer.Document = new FlowDocument(new Paragraph(new Run("Please select an employer.")));
					raise();
					return;
				}

				var result = await prep1.RunReport("wpf", employer, appSettings.Org, slips, PeriodVM.FromDate, PeriodVM.ToDate, superRate, gstRate);
				// On failure the message is shown in the viewer itself and printDocument stays
				// null.
				if (result.SuccessWithValue == false)
				{
					FlowReportViewer = new FlowDocumentScrollViewer();
					FlowReportViewer.Document = new FlowDocument(new Paragraph(new Run(result.Message)));
				}
				else
				{
					var strm = result.Result;

					// reset to position zero after writing
					strm.Position = 0;
					// The report stream is copied so two separate FlowDocuments can be built. One
					// is shown in the viewer and printDocument is kept for printing. A WPF FlowDocument
					// can only belong to one viewer at a time.
					var m = new MemoryStream();
					strm.CopyTo(m);

					// CopyTo leaves both streams at their end, so each one is rewound before a
					// document is parsed from it.
					strm.Seek(0, SeekOrigin.Begin);
					m.Seek(0, SeekOrigin.Begin);


					FlowDocument flow = XamlReporter.ProduceFlowDocument(strm);
					printDocument = XamlReporter.ProduceFlowDocument(m);

					FlowReportViewer = new FlowDocumentScrollViewer();
					FlowReportViewer.Document = flow;
					RaisePropertyChanged(nameof(FlowReportViewer));
				}
			}
			else if (arg is ITalredexPayslipsReport prep2)
			{
				// The payslips report receives the whole contractor list, including the "All"
				// placeholder.
				var result = await prep2.RunReport("wpf", slips, PeriodVM.FromDate, PeriodVM.ToDate, contractors, superRate, gstRate);
				if (result.SuccessWithValue == false)
				{
					FlowReportViewer = new FlowDocumentScrollViewer();
					FlowReportViewer.Document = new FlowDocument(new Paragraph(new Run(result.Message)));
				}
				else
				{
					var strm = result.Result;

					// reset to position zero after writing
					strm.Position = 0;
					// Same copy as the employer branch: one document to display, printDocument to print.
					var m = new MemoryStream();
					strm.CopyTo(m);

					strm.Seek(0, SeekOrigin.Begin);
					m.Seek(0, SeekOrigin.Begin);

					FlowDocument flow = XamlReporter.ProduceFlowDocument(strm);
					printDocument = XamlReporter.ProduceFlowDocument(m);

					FlowReportViewer = new FlowDocumentScrollViewer();
					FlowReportViewer.Document = flow;
					RaisePropertyChanged(nameof(FlowReportViewer));
				}
			}

			// Re-raises the command states and lists after the await, once the viewer has been
			// replaced.
			raise();
		}

		private async void ExecuteChoosePrinter()
		{
			var printer = new RegularPrinter(PrinterKey, appSettings.LocalConfig, appSettings.Logger);
			// The result of the printer choice is discarded.
			_ = await printer.ChoosePrinter();
		}

		/// Execture report commands 
		private async void ExecuteDoReport(object arg)
		{
			// The command parameter is lower-cased. "wpf" prints the previewed document; any other
			// value is passed to the report as its output format and used as the file extension.
			var format = (arg as string)?.ToLower();
			if (format == "wpf")
			{
				// printDocument exists only after a report has been previewed successfully, so printing
				// needs a preview first.
				if (printDocument == null)
				{
					Message = "Choose a report first";
					return;
				}

				var printer = new RegularPrinter(PrinterKey, appSettings.LocalConfig, appSettings.Logger);
				// The print margin here is 20; PrintAsync uses 10.
				_ = await printer.Print(printDocument, new Thickness(20), true);
				return;
			}
			else
			{
				// reports
				var report = SelectedReport;
				// Uses the same report as the last preview, so a report must be selected before
				// export.
				if (report is ITalredexEmployerPayslipsReport erep)
				{
					var employer = ContractorList.CurrentItem as Contractor;
					if (employer == null || employer.Id == -1)
					{
						Message = "Please select an employer.";
						return;
					}

					var result = await erep.RunReport(format, employer, appSettings.Org, slips, PeriodVM.FromDate, PeriodVM.ToDate, superRate, gstRate);
					if (result.SuccessWithValue == false)
					{
						Message = result.Message;
					}
					else
					{
						var strm = result.Result;
						// reset to position zero after writing
						strm.Position = 0;

						// The file name is the report name, the employer's official name and the
						// period end as yyyy-MM-dd, with format as the extension. For example,
						// format "pdf" gives "<ReportName> <employer> <yyyy-MM-dd>.pdf". The last
						// argument is built from the period start.
						var filename = FileTool.PrepareOutputFilePath($"{erep.ReportName} {employer.GetOfficialName()} {PeriodVM.ToDate:yyyy-MM-dd}.{format}", appSettings.OutputFolder, $"Payroll {PeriodVM.FromDate:yyyy-MM-dd}");

						using (var fileStream = File.Create(filename))
						{
							strm.Seek(0, SeekOrigin.Begin);
							strm.CopyTo(fileStream);
						}
						// UseShellExecute opens the file in whatever application the shell links
						// to its extension.
						System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filename) { UseShellExecute = true });
					}
				}
				else if (report is ITalredexPayslipsReport prep)
				{
					var result = await prep.RunReport(format, slips, PeriodVM.FromDate, PeriodVM.ToDate, contractors, superRate, gstRate);
					if (result.SuccessWithValue == false)
					{
						Message = result.Message;
					}
					else
					{
						var strm = result.Result;
						// reset to position zero after writing
						strm.Position = 0;

						// Same naming as the employer branch, but without an employer name.
						var filename = FileTool.PrepareOutputFilePath($"{prep.ReportName} {PeriodVM.ToDate:yyyy-MM-dd}.{format}", appSettings.OutputFolder, $"Payroll {PeriodVM.FromDate:yyyy-MM-dd}");

						using (var fileStream = File.Create(filename))
						{
							strm.Seek(0, SeekOrigin.Begin);
							strm.CopyTo(fileStream);
						}

						System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filename) { UseShellExecute = true });
					}
				}
			}

			raise();
		}

		public override void OnNavigatedTo()
		{
			// A fresh, empty viewer is created each time the view is shown, because
			// OnNavigatedFrom drops it.
			FlowReportViewer = new FlowDocumentScrollViewer();
			FlowReportViewer.Document = new FlowDocument();
			RaisePropertyChanged(nameof(FlowReportViewer));

			base.OnNavigatedTo();
			// Initialisation runs only on the first visit; later visits keep the loaded period and
			// slips.
			if (!hasBegun)
			{
				hasBegun = true;

				// init is not awaited, so the report lists may still be null here; raise() after
				// each query publishes them.
				_ = init();
				if (!periodVM.IsWorking)
				{
					// The default period is the current YummyWeek: seven days from its start date.
					// onPeriodChanged is called directly with the same range, worked out as the
					// day before the next week starts. hasBegun is already true, so runQuery goes
					// ahead.
					var thisWeek = YummyWeek.FromDate(DateTime.Today);
					PeriodVM.SetPeriod(thisWeek.Date, thisWeek.Date.AddDays(6));

					onPeriodChanged((thisWeek.Date, thisWeek.GetNextWeek().Date.AddDays(-1)));
				}
			}
		}

		public override void OnNavigatedFrom()
		{
			// Dropping the viewer lets the displayed FlowDocument go when the view is left.
			FlowReportViewer = null;
			RaisePropertyChanged(nameof(FlowReportViewer));
			base.OnNavigatedFrom();
		}

		/// <summary>
		/// Sorts the machine's reports by interface. FullPayslipReports and PayslipsReports are
		/// built with the same filter, so they hold the same reports. A report implementing both
		/// interfaces would appear in all three lists.
		/// </summary>
		private async Task init()
		{
			machine = await ReportMachine.Create(logger);

			FullPayslipReports = new ObservableCollection<ITalredexPayslipsReport>(machine.Reports.Where<ITalredexReport>(a => a is ITalredexPayslipsReport).Cast<ITalredexPayslipsReport>().ToList());
			EmployerReports = new ObservableCollection<ITalredexEmployerPayslipsReport>(machine.Reports.Where<ITalredexReport>(a => a is ITalredexEmployerPayslipsReport).Cast<ITalredexEmployerPayslipsReport>().ToList());
			PayslipsReports = new ObservableCollection<ITalredexPayslipsReport>(machine.Reports.Where<ITalredexReport>(a => a is ITalredexPayslipsReport).Cast<ITalredexPayslipsReport>().ToList());
		}

		/// <summary>
		/// Notifies every derived or replaced property in one call, and asks the commands to check
		/// their CanExecute again.
		/// </summary>
		private void raise()
		{
			ReportSelectedCommand.RaiseCanExecuteChanged();
			DoReportCommand.RaiseCanExecuteChanged();

			RaisePropertyChanged(nameof(IsWorking));
			RaisePropertyChanged(nameof(FullPayslipReports));
			RaisePropertyChanged(nameof(EmployerReports));
			RaisePropertyChanged(nameof(PayslipsReports));
			RaisePropertyChanged(nameof(FlowReportViewer));
			RaisePropertyChanged(nameof(PayslipCount));
		}

		/// <summary>
		/// Runs only while contractors is empty, so the lookups load once. If an exception is
		/// thrown before the contractor list is filled, the list stays empty and the next query
		/// tries again.
		/// </summary>
		private async Task loadLists()
		{
			if (contractors.Count == 0)
			{
				Message = "Initialising...";

				try
				{
					Task<IEnumerable<Contractor>> cons = contractorQuery.GetAllAsync();
					Task<IEnumerable<TimesheetActivity>> acts = activityQuery.GetAllAsync();
					Task<IEnumerable<Location>> ls = locationQuery.GetAllAsync();
					// This one returns a result wrapper, which is unwrapped with .Result below.
					var items = payslipQuery.GetPayslipItemTypes();

					var emps = employeeQuery.GetAllAsync();

					var divs = divisionQuery.GetAllAsync();

					// All six lookups run at the same time; the awaits that follow only collect
					// results that are already finished.
					await Task.WhenAll(cons, acts, ls, items, emps, divs);

					var consOrd = (await cons).OrderBy(a => a.ContractorName);

					// allActivities keeps archived activities and is what payslips are built with;
					// activities drops them.
					var actsOrdA = (await acts).OrderBy(a => a.Category).ThenBy(b => b.Order).ThenBy(c => c.Description);
					var actsOrd = actsOrdA.Where(a => a.Archived == false);

					// The "All" entry with Id -1 always comes first. The contractor filter keeps
					// it, and readContractorFilter turns it into null.
					contractors.Add(Contractor.CreateEmpty(-1, "All"));
					foreach (var a in consOrd)
						contractors.Add(a);

					foreach (var a in actsOrd)
						activities.Add(a);

					// all activities includes archived ones
					foreach (var a in actsOrdA)
						allActivities.Add(a);

					allLocations = (await ls).ToArray();

					itemTypes = (await items).Result.ToArray();

					employees = (await emps).ToArray();

					allDivisions = (await divs).ToArray();
				}
				catch (Exception e)
				{
					Message = "ERROR!! " + e.Message;
					// The error stays visible for five seconds before Message is cleared below.
					await Task.Delay(5000);
				}

				Message = null;
			}

		}

		#endregion

		#region Query Logic

		private async void onPeriodChanged((DateTime from, DateTime to) period)
		{
			startTime = period.from;
			endTime = period.to;

			await filterChanged();
		}

		private async Task runQuery(DateTime startTime, DateTime endTime, int? contractorId)
		{
			// Quick exit without the lock; the check inside the lock decides in the end.
			if (!hasBegun || periodVM.IsWorking)
				return;

			lock (lockObj)
			{
				if (periodVM.IsWorking == true)
					return;

				periodVM.IsWorking = true;
			}
			raise();

			await loadLists();
			Message = "Loading...";

			slips.Clear();
			raise();


			try
			{
				// Payslips and both rates load at the same time. The rates are looked up for the
				// period end.
				var tsts = loadStats(startTime, endTime, contractorId);
				var tg = orgConfigQuery.GetGSTRateAsync(endTime);
				var ts = orgConfigQuery.GetSuperRateAsync(endTime);
				await Task.WhenAll(tsts, tg, ts);

				gstRate = (await tg);

				superRate = (await ts);

				Message = null;
			}
			catch (Exception e)
			{
				Message = "ERROR!! " + e.Message;
				await Task.Delay(5000);
			}

			// Any earlier preview is discarded because it was built from the previous slips. printDocument
			// is reset too.
			periodVM.IsWorking = false;
			printDocument = null;
			FlowReportViewer = new FlowDocumentScrollViewer();
			FlowReportViewer.Document = new FlowDocument();
			RaisePropertyChanged(nameof(FlowReportViewer));
			raise();

			if (this.startTime != startTime || this.endTime != endTime)
				await filterChanged();
		}

		private async Task filterChanged()
		{
			// Refresh applies the filter again, since it depends on periodVM.FromDate, and this
			// can change CurrentItem.
			ContractorList.Refresh();

			var contractorId = readContractorFilter();

			await runQuery(startTime, endTime, contractorId);
		}

		/// <summary>
		/// Returns null both when nothing is selected and when "All" is selected.
		/// </summary>
		private int? readContractorFilter()
		{
			// This causes the refresh: a dependency on CurrentItem
			var contractor = ContractorList.CurrentItem as Contractor;

			if (contractor != null && contractor.Id == -1)
				return default(int?);

			return contractor?.Id;
		}

		private async Task loadStats(DateTime from, DateTime to, int? contractorId)
		{
			slips.Clear();

			ResultMessage<List<PayslipYtd>>? r;

			if (contractorId == null)
				r = await payslipQuery.GetPayslipYtds(from, to);
			else
				r = await payslipQuery.GetPayslipYtdsForContractor(from, to, contractorId.Value);


			// Results for a period that is no longer current are dropped and slips stays empty.
			// runQuery's final check then queries again for the current period.
			if (from != startTime || to != endTime)
				return;

			// A failed or missing result is thrown and shown by runQuery's catch.
			if (r.FailedOrNull)
				throw new Exception(r.Message);

			foreach (var p in r.Result)
			{
				try
				{
					// Single throws unless exactly one employee matches. That payslip is then
					// skipped with a message, and the rest still load.
					var emp = employees.Single(a => a.EmployeeId == p.EmployeeId);
					slips.Add(PayslipDisplayViewModel.FromPayslip(p, contractors, itemTypes, allActivities, allLocations, allDivisions));
				}
				catch (Exception e)
				{
					Message = $"Problem loading payslip {p.PayslipId}. {e.Message}";
				}
			}

		}
		#endregion

		#region Printing

		/// <summary>
		/// Centres and stretches the document, then prints it with a margin of 10. Any exception is
		/// returned as a failed ResultMessage, and the printer's own result is discarded.
		/// </summary>
		public static async Task<ResultMessage> PrintAsync(FlowDocument flow, Yummy.App.IAppConfig localUserConfig, Yummy.Logging.ILoggerFacade log, bool landscape)
		{
			try
			{
				var content = XamlReporter.CenterAndStretch(flow);

				var printer = new RegularPrinter(PrinterKey, localUserConfig, log);
				_ = await printer.Print(content, new Thickness(10), landscape);

			}
			catch (Exception e)
			{
				return ResultMessage.Fail(e.Message);
			}

			return ResultMessage.EmptySuccess;
		}

		#endregion
	}
}
