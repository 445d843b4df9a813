/*
 * Loads payslips for a chosen date range, by employee id, by contractor or for everyone, and shows
 * them in a sortable list that can be narrowed by host farm, region or location. From that list it
 * runs weekly reports and payslip PDFs, sends email commands, writes ABA payment files and deletes
 * payslips. Navigating to the view first loads the lookup lists that each PayslipDisplayViewModel
 * is built from. Loading payslips then fills two collections, the full result and the visible
 * subset, and builds the WorkHosts tree. Edits to one payslip happen in CurrentPayslip, whose
 * event streams are subscribed here so that save, finalise, delete and the other actions go
 * through the mediator and then refresh the matching rows. Changes to the search inputs mark the
 * state dirty, which closes confirmation prompts and re-checks every command; status text reaches
 * the view through Message, and control strings go through MessageReceived.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Data;
using Microsoft.Identity.Client;
using Prism.Commands;
using Yummy;
using Yummy.App;
using Yummy.Central;
using GalviVan.UI;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.List;
using Yummy.Payroll;
using Yummy.Reporter.Payroll;
using Yummy.Types;
using Yummy.Work;
using Yummy.WpfShell.Common;
using LoadingViewModel = Yummy.WpfShell.Common.LoadingViewModel;

namespace ZensaRix.Payroll;

using System.Diagnostics;
using System.IO;
using Yummy.Logging;

/// <summary>
/// Navigation hooks load the lookup lists when the view is shown and drop loaded data when it is
/// left.
/// </summary>
public class BrowsePayslipsViewModel:NavigationViewModelBase
{
    /// <summary>
    /// Supplies the output folder, the settings query and the current organisation code used by
    /// host matching.
    /// </summary>
    readonly FarmAppSettings farmApp;
    IContractorQuery contractorQuery;
    IEmployeeQuery employeeQuery ;
    ILocationQuery locationQuery ;
    IDivisionQuery divisionQuery ;
    IPayslipQuery payslipQuery ;
    IWorkQuery workQuery;
    IOrgConfigQuery orgConfigQuery;
    IMessageStream mediator;
    /// <summary>
    /// Holds the handles for the eleven CurrentPayslip streams subscribed in the constructor.
    /// </summary>
    IDisposable[] subscriptions;
    ILoggerFacade logger;
    IOrganisationQuery orgQuery;
    /// <summary>
    /// Primary company, fetched by LoadContractors and handed to the weekly report generator.
    /// </summary>
    Contractor farmBusiness;
    public LoadingViewModel LoadingVM { get; set; } = new LoadingViewModel();
      
    /// <summary>
    /// Creates no commands, collections or editor; only the full constructor wires the view model.
    /// </summary>
    public BrowsePayslipsViewModel(){}
    
    public BrowsePayslipsViewModel(FarmAppSettings farmApp, IMessageStream mediator,  IContractorQuery contractorQuery,
        IEmployeeQuery employeeQuery, 
        IPayslipQuery payslipQuery, IOrgConfigQuery configQuery, ILoggerFacade logger, IWorkQuery workQuery, 
        ILocationQuery locationQuery, IOrganisationQuery orgQuery,
        IDivisionQuery divisionQuery)
    {
        this.farmApp = farmApp;
        this.contractorQuery = contractorQuery;
        this.employeeQuery = employeeQuery;
        this.payslipQuery = payslipQuery;
        this.orgConfigQuery = configQuery; 
        
        this.mediator = mediator;
        this.logger = logger;
        this.workQuery = workQuery;
        this.locationQuery = locationQuery;
        this.orgQuery = orgQuery;
        this.divisionQuery = divisionQuery;
        // Prism re-checks these can-execute predicates only when RaiseCanExecuteChanged is called,
        // which the IsLoading, SearchId, ContractorToSearch and date setters and makeDirty do.
        LoadCommand = new DelegateCommand(ExecuteLoadPayslips, CanLoadPayslips);
        LoadNextWeekCommand = new DelegateCommand(ExecuteNextWeek, CanLoadPayslips);
        LoadPreviousWeekCommand = new DelegateCommand(ExecutePreviousWeek,  CanLoadPayslips);
        RunReportsCommand = new DelegateCommand(ExecuteRunReports, CanReport);
        // These two have no predicate, so they stay enabled and do nothing until a report run has
        // recorded a folder.
        OpenReportsCommand = new DelegateCommand(ExecuteOpenReports );
        OpenAbaReportsCommand = new DelegateCommand(ExecuteOpenAbaReports );
        RunPayslipsCommand = new DelegateCommand(ExecuteRunPayslips, CanRunPayslips);
        EmailPayslipsCommand = new DelegateCommand(ExecuteEmailPayslips, CanEmailPayslips);
        ConfirmEmailPayslipsCommand = new DelegateCommand(ExecuteConfirmEmailPayslips);
        ConfirmEmailSelectedPayslipsCommand = new DelegateCommand(ExecuteConfirmEmailSelectedPayslips);
        CancelEmailCommand = new DelegateCommand(ExecuteCancelEmail);
        EmailContractorCommand = new DelegateCommand(ExecuteEmailContractors, CanEmailContractor);
        ConfirmEmailContractorCommand = new DelegateCommand(ExecuteConfirmEmailContractors);
        GotoAbaStateCommand = new DelegateCommand(ExecuteGotoAbaState, CanMakeAba);
        MakeAbaCommand = new DelegateCommand(ExecuteMakeAba, CanMakeAba);
        MakeAbaSelectedCommand = new DelegateCommand(ExecuteMakeAbaSelected, CanMakeAba);
        SortByCommand = new DelegateCommand<string>(ExecuteSortBy);
        SelectHostCommand = new(ExecuteSelectHost);
        SelectLocationCommand = new (ExecuteSelectLocation);
        DeletePayslipsCommand = new DelegateCommand(ExecuteDeletePayslips, CanDeletePayslips);
        ConfirmDeletePayslipsCommand = new DelegateCommand(ExecuteConfirmDelete);
        CancelDeletePayslipsCommand = new DelegateCommand( ExecuteCancelDelete);
       
        
        // Contractors holds every contractor plus the "All" placeholder, and ContractorsCV is the
        // filtered view the selector binds to.
        Contractors = [];
        ContractorsCV = new ListCollectionView(Contractors);
        ContractorsCV.IsLiveFiltering = true;
        // With live filtering, a contractor stays visible only if its LastActive is on or after
        // the selected start date. The placeholder named "All" passes whatever the date.
        ContractorsCV.Filter = a =>
        {
            return ((a as Contractor).LastActive >= SelectedStartDate) || ( (a as Contractor).ContractorName == "All" ) ;
        };
        // Any change of the current contractor in the view throws away loaded payslips, so the
        // list never shows results for a different selection.
        ContractorsCV.CurrentChanged += ContractorsCV_CurrentChanged;
        
        // The editor shares the payslip, employee and config queries, and its streams are
        // subscribed below.
        CurrentPayslip = new PayslipEditViewModel(payslipQuery, employeeQuery,orgConfigQuery);
       
        // The view wraps payslips, the visible subset, not loadedPayslips; SortByCommand sets its
        // sort order.
        Payslips = new ListCollectionView(payslips);

        // The size of eleven matches the eleven streams subscribed below.
        subscriptions = new IDisposable[11];
        subscriptions[0] = CurrentPayslip.PayslipSaved.Subscribe(SavePayslip);
        subscriptions[1] = CurrentPayslip.PayslipFinalised.Subscribe(FinalisePayslip);
        subscriptions[2] = CurrentPayslip.PayslipUnfinalised.Subscribe(UnfinalisePayslip);
        subscriptions[3] = CurrentPayslip.PayslipDeleted.Subscribe(DeletePayslip);
        subscriptions[4] = CurrentPayslip.NextPayslip.Subscribe(NextPayslip);
        subscriptions[5] = CurrentPayslip.PreviousPayslip.Subscribe(PreviousPayslip);
        subscriptions[6] = CurrentPayslip.PayslipLoaded.Subscribe(PayslipLoadedHandler);
        subscriptions[7] = CurrentPayslip.PayslipEmailed.Subscribe(EmailPayslip);
        // Editor status text is copied straight into this view model's Message.
        subscriptions[8] = CurrentPayslip.GotMessage.Subscribe( (string s)=> Message = s );
        subscriptions[9] = CurrentPayslip.PayslipPDFed.Subscribe(PDFPayslip);
        subscriptions[10] = CurrentPayslip.PieceworkRecordGenerated.Subscribe(LoadPieceworkRecord);
        
        // The default range is the payroll week that contains the day seven days ago, running
        // seven days from its start. The fields are written directly so the setters do not run
        // here, which avoids a contractor reload and a dirty flag during construction.
        var d = YummyWeek.FromDate(DateTime.Today.AddDays(-7));
        this.selectedStartDate = d.Date;
        this.selectedEndDate = d.Date.AddDays(6);
        
        
    }
    
    
    
    public DelegateCommand LoadCommand { get; private set; }
    
    public DelegateCommand LoadNextWeekCommand { get; private set; }
    
    public DelegateCommand LoadPreviousWeekCommand { get; private set; }
    
    public DelegateCommand RunReportsCommand { get; private set; }
    
    public DelegateCommand OpenReportsCommand { get; private set; }
    public DelegateCommand OpenAbaReportsCommand { get; private set; }

    public DelegateCommand RunPayslipsCommand { get; private set; }

    public DelegateCommand EmailPayslipsCommand {get; private set; }

    public DelegateCommand ConfirmEmailPayslipsCommand { get; private set; }
    public DelegateCommand ConfirmEmailSelectedPayslipsCommand { get; private set; }

    public DelegateCommand CancelEmailCommand { get; private set;}

    public DelegateCommand EmailContractorCommand { get; private set;}

    public DelegateCommand ConfirmEmailContractorCommand { get; private set;}
    
    public DelegateCommand GotoAbaStateCommand {get; private set; }
    
    public DelegateCommand MakeAbaCommand {get; private set; }
    
    public DelegateCommand MakeAbaSelectedCommand {get; private set; }
    
    public DelegateCommand DeletePayslipsCommand {get; private set; }
    public DelegateCommand ConfirmDeletePayslipsCommand { get; private set; }

    public DelegateCommand CancelDeletePayslipsCommand {get; private set; }
    
    public DelegateCommand<string> SortByCommand {get; private set; }

    /// <summary>
    /// Builds the whole week's report set for the visible payslips into a folder named after the
    /// start date, which is the same folder the ABA files use.
    /// </summary>
    async void ExecuteRunReports()
    {
        var week = YummyWeek.FromDate(selectedStartDate);
        // The range must be exactly one payroll week: the start must equal the start of its own
        // week and the end must be six days later. For example, a start three days into a week
        // fails, and so does a full week with an eight-day end. Payslips must also be loaded.
        if (week.Date != selectedStartDate.Date || week.Date.AddDays(6) != selectedEndDate.Date ||
            payslips.Count == 0)
        {
            Message = "Select a single payroll week then load";
            return;
        }

        Message = "Creating...";
        var gst = await orgConfigQuery.GetGSTRateAsync( selectedStartDate);
        var super = await orgConfigQuery.GetSuperRateAsync(selectedStartDate);
        var settingsResult  = await farmApp.AppSettingsQuery.GetFMSSettings(); 
        // When the settings result is null, entitlements are shown on payslips by default.
        var showPersonalLeave = settingsResult.Result?.GlobalAppSettings.ShowEntitlementsOnPayslip ?? true;
        var wkStr = selectedStartDate.ToString("yyyy-MM-dd");
        var outFolder = Path.Combine(farmApp.OutputFolder, "Payroll " + wkStr);
        // The folder is recorded before generation runs, so OpenReportsCommand opens it even if
        // generation stops partway.
        lastOutfolder = outFolder;
        ReportsReady = false;
        var reporter = await PayrunReporter.Create(outFolder, logger);
        // Contractors is the unfiltered collection, so the generator receives every contractor,
        // including the "All" placeholder and those hidden by the date filter.
        await reporter.GenerateWeeklyReports(week, Contractors.ToArray(), payslips, farmBusiness,gst, super, allActivities, showPersonalLeave );
        ReportsReady = true;
        Message = "Generation complete";
        
        // Status text is cleared after four seconds; the same pattern recurs throughout.
        await Task.Delay(4000);
        Message = "";

    }

    /// <summary>
    /// Reports are allowed only when not loading and when no search input has changed since the
    /// last load or selection. dirtyVars starts true, so reports stay disabled until the first load
    /// finishes.
    /// </summary>
    bool CanReport()
        {
            return !IsLoading  && !dirtyVars;
        }
    /// <summary>
    /// There are three cases. With an open payslip, that one is rendered and opened. With an
    /// employee id where every visible payslip belongs to that employee, each one is written into a
    /// folder named after the id. Otherwise only a hint is shown.
    /// </summary>
    async void ExecuteRunPayslips()
    {
        HasDataErrors = false;
        if ( selectedPayslip != null)
        {
            await RunPayslip(selectedPayslip);
        } 
        else if (searchId != null && payslips.Count > 0 
          && payslips.All(a => a.EmployeeId == searchId.Value))
        {
            Message = "Creating...";
            ReportsReady = false;
            var gst = await orgConfigQuery.GetGSTRateAsync( selectedStartDate);
            var settingsResult  = await farmApp.AppSettingsQuery.GetFMSSettings(); 
            var showPersonalLeave = settingsResult.Result?.GlobalAppSettings.ShowEntitlementsOnPayslip ?? true;
            var outFolder = Path.Combine(farmApp.OutputFolder, $"Payslips for {searchId.Value}");
            lastOutfolder = outFolder;
            var reporter = await PayrunReporter.Create(outFolder, logger);
            foreach (var pay in payslips)
            {
                pay.GetPayslip();
                await reporter.Payslip(pay, showPersonalLeave);
            }
            ReportsReady = true;
            Message = "Generation complete";
            
            await Task.Delay(4000);
            Message = "";
        }
        else
        {
        
            Message = "Enter a valid employee ID and load payslips";
        }
        
    }

    /// <summary>
    /// Writes one payslip into the fixed folder "Payslip for selected" and opens the returned file
    /// through the shell's default handler. Both ExecuteRunPayslips and PDFPayslip use it.
    /// </summary>
    async Task RunPayslip(PayslipDisplayViewModel payslip)
    {
        HasDataErrors = false;
        Message = "Creating...";
        ReportsReady = false;
        var gst = await orgConfigQuery.GetGSTRateAsync( selectedStartDate);
        var settingsResult  = await farmApp.AppSettingsQuery.GetFMSSettings(); 
        var showPersonalLeave = settingsResult.Result?.GlobalAppSettings.ShowEntitlementsOnPayslip ?? true;
        var outFolder = Path.Combine(farmApp.OutputFolder, "Payslip for selected" );
        lastOutfolder = outFolder;
        var reporter = await PayrunReporter.Create(outFolder, logger);
        var fname = await reporter.Payslip(payslip, showPersonalLeave );
        ReportsReady = true;
        Message = "";
            Process.Start(new ProcessStartInfo(fname){UseShellExecute = true});
    }
    
    /// <summary>
    /// An employee id is required even when the run would only render the open payslip.
    /// </summary>
    bool CanRunPayslips()
    {
        return !IsLoading && searchId  != null; 
    }

    /// <summary>
    /// Opens the last report folder through the shell once a run has recorded one.
    /// </summary>
    async void ExecuteOpenReports()
    {
        if (lastOutfolder != null)
        {
          Process.Start(new ProcessStartInfo(lastOutfolder){UseShellExecute = true});   
        }
        
    }
    async void ExecuteOpenAbaReports()
    {
        if (lastAbaOutfolder != null)
        {
            Process.Start(new ProcessStartInfo(lastAbaOutfolder){UseShellExecute = true});   
        }
        
    }
    
    /// <summary>
    /// Only raises a confirmation prompt: with more than one row selected it asks to confirm the
    /// selected payslips, otherwise all of the contractor's payslips for the week. The check is
    /// repeated because this can run while the command's state is out of date.
    /// </summary>
    async void ExecuteEmailPayslips()
    {
        if (!CanEmailPayslips())
        {
            Message = "Please select a contractor and a single payroll week then load";
            await Task.Delay(4000);
            Message = "";
            return;
        }
        if (SelectedPayslipCount > 1)
        {
            IsConfirmingSelectedPayslipEmails = true;
        }
        else
        {
         IsConfirmingPayslipEmails = true;   
        }
        
        
    }

    /// <summary>
    /// Sends one command that emails every payslip of the selected contractor for the week start.
    /// The prompt closes before sending, and the final message appears once SendAsync returns.
    /// </summary>
    async void ExecuteConfirmEmailPayslips()
    {
        if (!CanEmailPayslips())
        {
            Message = "Please select a contractor and a single payroll week then load";
            await Task.Delay(4000);
            Message = "";
            IsConfirmingPayslipEmails = false;
            return;
        }
        var week = YummyWeek.FromDate(selectedStartDate);
        var conId = ContractorToSearch.Id;
        var cmd = new EmailContractorPayslipsCommand(Guid.NewGuid(), week.Date, conId);
        Message = "Emailing...";
        
        IsConfirmingPayslipEmails = false;
        await mediator.SendAsync(cmd );

        Message = "Command received, emails will be sent.";
        
        await Task.Delay(4000);
        Message = "";
    }
    
    /// <summary>
    /// Sends only the ids of the current selection. The contractor and single-week checks still
    /// apply even though the command carries no contractor or week.
    /// </summary>
    async void ExecuteConfirmEmailSelectedPayslips()
    {
        if (!CanEmailPayslips())
        {
            Message = "Please select a contractor and a single payroll week then load";
            await Task.Delay(4000);
            Message = "";
            IsConfirmingSelectedPayslipEmails = false;
            return;
        }
        var week = YummyWeek.FromDate(selectedStartDate);
        var cmd = new EmailSomePayslipsCommand(Guid.NewGuid(),selectedVMs.Select(a=>a.PayslipId).ToArray() );
        Message = "Emailing...";
        
        IsConfirmingSelectedPayslipEmails = false;
        await mediator.SendAsync(cmd );

        Message = "Command received, emails will be sent.";
        
        await Task.Delay(4000);
        Message = "";
    }

    /// <summary>
    /// Like the payslip email flow, this only opens the contractor-report confirmation after the
    /// same checks.
    /// </summary>
    async void ExecuteEmailContractors()
    {
        if (!CanEmailContractor())
        {
            Message = "Please select a contractor and a single payroll week then load";
            await Task.Delay(4000);
            Message = "";
            return;
        }
        
        IsConfirmingContractorEmails = true;
    }

    /// <summary>
    /// Sends the contractor reports command for the selected contractor and the week start, using
    /// the same checks as payslip emails.
    /// </summary>
    async void ExecuteConfirmEmailContractors()
    {
        if (!CanEmailPayslips())
        {
            Message = "Please select a contractor and a single payroll week then load";
            await Task.Delay(4000);
            Message = "";
            IsConfirmingContractorEmails = false;
            return;
        }
        var week = YummyWeek.FromDate(selectedStartDate);
        var conId = ContractorToSearch.Id;
        var cmd = new EmailContractorReportsCommand(Guid.NewGuid(), week.Date, conId);
        Message = "Emailing...";
        
        IsConfirmingContractorEmails = false;
        await mediator.SendAsync(cmd );
        
        Message = "Command received, emails will be sent.";
        
        await Task.Delay(4000);
        Message = "";
    }

    /// <summary>
    /// Closes all three email prompts at once.
    /// </summary>
    void ExecuteCancelEmail()
    {
        IsConfirmingPayslipEmails = false;
        IsConfirmingSelectedPayslipEmails = false;
        IsConfirmingContractorEmails = false;
    }

    /// <summary>
    /// This check gates emailing, ABA files and contractor reports. It needs a real contractor (the
    /// placeholder has Id -1), a non-empty visible list in which every payslip belongs to that
    /// contractor, a range of exactly one payroll week, and every pay period starting on that
    /// week's start. For example, contractor 12 with one visible payslip from contractor 15 fails.
    /// The visible list may already have been narrowed by a host or location selection.
    /// </summary>
    bool CanEmailPayslips()
    {
        var c = ContractorToSearch;
        if (c == null || c.Id < 0)
        {
            return false;
        }
        if (payslips.Count == 0 || !payslips.All(a=>a.ContractorId == c.Id))
        {
            return false;
        }
        var week = YummyWeek.FromDate(selectedStartDate);
        if (week.Date != selectedStartDate.Date || week.Date.AddDays(6) != selectedEndDate.Date)
        {
            return false;
        }
        if (!payslips.All(a=>a.PayPeriodStart.Date == week.Date))
        {
            return false;
        }
        return true; 
    }

    bool CanEmailContractor()
    {
        return CanEmailPayslips();
    }

    /// <summary>
    /// Switches to the ABA panel. It publishes "clear" so listeners reset earlier messages, then
    /// publishes each validation message for the contractor's visible payslips against the
    /// employees fetched for that week.
    /// </summary>
    async void ExecuteGotoAbaState()
    {
        messageSubject.OnNext("clear");
        AbaState = true;
        OverviewState = false;
        var contractor = ContractorToSearch;
        var week = YummyWeek.FromDate(selectedStartDate);
        var employees = await employeeQuery.GetDtosForContractor(contractor.Id, week);
        var msgs = AbaReporter.Validate(contractor, payslips, employees);
        foreach (var msg in msgs)
        {
            messageSubject.OnNext(msg);
        }
        
    }
    /// <summary>
    /// Makes ABA files from every visible payslip.
    /// </summary>
    async void ExecuteMakeAba()
    {
        HasDataErrors = false;
        var contractor = ContractorToSearch;
        var week = YummyWeek.FromDate(selectedStartDate);
        var employees = await employeeQuery.GetDtosForContractor(contractor.Id, week);
        await makeAba(payslips, employees );
       
    }
    
    /// <summary>
    /// Makes ABA files from the current selection only.
    /// </summary>
    async void ExecuteMakeAbaSelected()
    {
        HasDataErrors = false;
        var contractor = ContractorToSearch;
        var week = YummyWeek.FromDate(selectedStartDate);
        var employees = await employeeQuery.GetDtosForContractor(contractor.Id, week);
        await makeAba(selectedVMs, employees );
       
    }

    bool CanMakeAba()
    {
        return CanEmailPayslips();
    }

    /// <summary>
    /// Validates first. With no messages, it splits the payslips into parts and writes one file per
    /// part into the week's "Payroll yyyy-MM-dd" folder. With messages, it publishes them and flags
    /// data errors instead of writing anything.
    /// </summary>
    async Task makeAba(IEnumerable<PayslipDisplayViewModel> payslipVMs, IEnumerable<OrgEmployeeDto> employees  )
    {
        Contractor c = ContractorToSearch;
        var week = YummyWeek.FromDate(selectedStartDate);
        Message = "Validating...";
        AbaReportsReady = false;
        var wkStr = selectedStartDate.ToString("yyyy-MM-dd");
        var outFolder = Path.Combine(farmApp.OutputFolder, "Payroll " + wkStr);
        lastAbaOutfolder = outFolder;
        var reporter = await AbaReporter.Create(outFolder, logger);
        var payVMs = payslipVMs;
        var mss = AbaReporter.Validate(c, payVMs, employees);
        if (mss.Length == 0)
        {
            // make sure the amount is < 999,999
            var maxAmt = 990000m;
            // Payslips are split into parts so no single payment file totals more than maxAmt. A
            // new part starts when adding the next payslip would take the running total past
            // maxAmt. For example, with 600,000 then 500,000 then 10,000, part one holds 600,000
            // and the 500,000 and 10,000 make part two.
            List<List<PayslipDisplayViewModel>> chunks = [];
            List<PayslipDisplayViewModel> chunk = [];
            decimal amount = 0;
            foreach (var payslip in payVMs)
            {
                // The check runs before the payslip is added, so the payslip that would push the
                // total past the limit starts a new part. A part is never left empty.
                if (chunk.Count > 0 && amount + payslip.NetPayAmount > maxAmt )
                {
                    chunks.Add(chunk);
                    amount = 0;
                    chunk = [];
                }
                chunk.Add(payslip);
                amount += payslip.NetPayAmount;
            }
            chunks.Add(chunk);
            
            try
            {
                // The first file has no suffix and later ones get "_PART" plus their one-based
                // number. For example, three parts produce the base name, then _PART2, then
                // _PART3.
                for (var i = 0; i < chunks.Count; i++)
                {
                    var part = "";
                    if (i > 0)
                    {
                      part = $"_PART{i + 1}";
                    }
                    await reporter.EmployerAbaFile(c, chunks[i], employees, part);   
                }
                

                 
                AbaReportsReady = true;
                Message = "Generation complete";
            
                await Task.Delay(4000);
                // Setting this to false also publishes "clear" through the HasDataErrors setter.
                HasDataErrors = false;
            }
            catch (Exception ex)
            {
                AbaReportsReady = false;
                Message = "Error: " + ex.Message;
                
                await Task.Delay(4000);
                HasDataErrors = false; 
            }
            
        }
        else
        {
            AbaReportsReady = false;
            foreach (var ms in mss)
            {
                messageSubject.OnNext(ms);
            }
            HasDataErrors = true;
            // Clearing PayslipLoaded makes the HasDataErrors getter report true, so the error
            // panel shows even if a payslip was open.
            PayslipLoaded = false;
        }
        Message = "";
        MakeAbaSelectedCommand.RaiseCanExecuteChanged();
    }

    public override string Title => "Payslips";

    public PayslipEditViewModel CurrentPayslip { get; private set; }
    
    /// <summary>
    /// Set by LoadPayslip and SelectPayslips; a value above one makes ExecuteEmailPayslips ask to
    /// confirm the selected payslips.
    /// </summary>
    public int SelectedPayslipCount { get; private set; }

    bool payslipLoaded;

    /// <summary>
    /// Also raises HasDataErrors, because that getter depends on this flag.
    /// </summary>
    public bool PayslipLoaded
    {
        get { return payslipLoaded; }
        set
        {
            payslipLoaded = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasDataErrors));
        }
    }

    bool abaState;

    public bool AbaState
    {
        get { return abaState; }
        set
        {
            abaState = value;
            OnPropertyChanged();
        }
    }

    bool overviewState;

    public bool OverviewState
    {
        get { return overviewState; }
        set
        {
            overviewState = value;
            OnPropertyChanged();
        }
    }

    bool hasDataErrors;

    /// <summary>
    /// Reads true only when errors were flagged and no payslip is open. Setting it to false
    /// publishes "clear" to MessageReceived.
    /// </summary>
    public bool HasDataErrors
    {
        get { return hasDataErrors && !payslipLoaded; }
        set
        {
             hasDataErrors = value;
             if (!value)
             {
                 messageSubject.OnNext("clear");
             }
            OnPropertyChanged();
        }
    }

    string message;

    /// <summary>
    /// HasMessage is raised along with Message because it is derived from it.
    /// </summary>
    public string Message
    {
        get { return message; }
        set
        {
            message = value;
            RaisePropertyChanged(nameof(HasMessage));
            OnPropertyChanged();
            
        }
    }

    public bool HasMessage => !String.IsNullOrEmpty(Message);
    

    bool isLoading;

    /// <summary>
    /// Besides re-checking the load and report commands, this marks state dirty.
    /// ExecuteLoadPayslips therefore sets IsLoading to false before calling makeDirty(false); the
    /// reverse order would leave reports disabled.
    /// </summary>
    public bool IsLoading
    {
        get { return isLoading; }
        set
        {
            isLoading = value;
            OnPropertyChanged();
            LoadCommand.RaiseCanExecuteChanged();
            LoadNextWeekCommand.RaiseCanExecuteChanged();
            LoadPreviousWeekCommand.RaiseCanExecuteChanged();
            RunReportsCommand.RaiseCanExecuteChanged();
            makeDirty();
        }
    }

    public ListCollectionView Payslips { get; private set; }

    /// <summary>
    /// Recomputed on each read from the visible payslips; ExecuteLoadPayslips raises the change
    /// notifications for all three totals.
    /// </summary>
    public decimal TotalGross => payslips.Cast<IPayCosts>().Sum(a => a.GrossPay);

    public decimal TotalTax => payslips.Cast<IPayCosts>().Sum(a => a.Tax);

    public decimal TotalNet => payslips.Cast<IPayCosts>().Sum(a => a.NetPay);

    int? searchId;
    /// <summary>
    /// A positive id takes priority over the contractor when loading, and CanLoadPayslips refuses
    /// to load when both are set.
    /// </summary>
    public int? SearchId
    {
        get { return searchId; }
        set
        {
            searchId = value;
            OnPropertyChanged();
            LoadCommand.RaiseCanExecuteChanged();
            makeDirty();
            
        }
    }

    /// <summary>
    /// Starts as the shared "All" placeholder, meaning no contractor filter.
    /// </summary>
    Contractor contractorToSearch = emptyContractor;

    public Contractor ContractorToSearch
    {
        get
        {
            return contractorToSearch;
        }
        set
        {
            contractorToSearch = value;
            
            OnPropertyChanged();
            
            LoadCommand.RaiseCanExecuteChanged();
            makeDirty();
         
        }
    }

    DateTime selectedStartDate;
    
    /// <summary>
    /// The time part is dropped. If the end falls before the new start, the end becomes start plus
    /// six days, for example a start moved past the old end gives a full week from the new start.
    /// Contractors are reloaded because the view's filter depends on the start date; that reload is
    /// not awaited and reports "double up" if one is already running.
    /// </summary>
    public DateTime SelectedStartDate
    {
        get { return selectedStartDate; }
        set
        {
            selectedStartDate =value.Date;
            OnPropertyChanged();
            if (selectedEndDate < SelectedStartDate)
            {
                selectedEndDate = selectedStartDate.AddDays(6);
                OnPropertyChanged(nameof(SelectedEndDate));
            }
            LoadCommand.RaiseCanExecuteChanged();
            LoadContractors();
            makeDirty();
        }
    }

    DateTime selectedEndDate;

    /// <summary>
    /// The end is not checked against the start here; CanLoadPayslips disables loading while start
    /// is after end.
    /// </summary>
    public DateTime SelectedEndDate
    {
        get { return selectedEndDate; }
        set
        {
            selectedEndDate = value.Date;
            OnPropertyChanged();
            LoadCommand.RaiseCanExecuteChanged();
            makeDirty();
        
        }
    }


    
    public ObservableCollection<Contractor> Contractors { get; set; }

    public ListCollectionView ContractorsCV { get; set; }

    bool reportsReady;
    /// <summary>
    /// Set by makeDirty; true means the search inputs changed since the last load or selection.
    /// </summary>
    bool dirtyVars = true;

    public bool ReportsReady
    {
        get {return reportsReady;}
        private set
        {
            reportsReady = value;
            OnPropertyChanged();
        }
    }

    bool abaReportsReady;
    public bool AbaReportsReady
    {
        get {return abaReportsReady;}
        private set
        {
            abaReportsReady = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Recorded when a report or ABA run begins; the open commands use them.
    /// </summary>
    string lastOutfolder;
    string lastAbaOutfolder;

    bool isConfirmingPayslipEmails;

    public bool IsConfirmingPayslipEmails
    {
        get 
        {
            return isConfirmingPayslipEmails;
        }
        private set 
        {
            isConfirmingPayslipEmails = value;
            OnPropertyChanged();
        }
    }

    bool isConfirmingSelectedPayslipEmails;
    public bool IsConfirmingSelectedPayslipEmails
    {
        get 
        {
            return isConfirmingSelectedPayslipEmails;
        }
        private set 
        {
            isConfirmingSelectedPayslipEmails = value;
            OnPropertyChanged();
        }
    }

    bool isConfirmingContractorEmails;

    public bool IsConfirmingContractorEmails
    {
        get
        {
            return isConfirmingContractorEmails;
        }
        private set 
        {
            isConfirmingContractorEmails = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Carries control strings for the view ("clear", "next", "previous", "index:n") as well as ABA
    /// validation messages.
    /// </summary>
    Subject<string> messageSubject = new Subject<string>();

    public IObservable<string> MessageReceived => messageSubject.AsObservable();

    public ObservableCollection<WorkHostVM> WorkHosts { get; private set; } = [];

    /// <summary>
    /// loadedPayslips holds the whole result of the last load, and payslips holds what is shown,
    /// possibly narrowed by host or location. After a load, both hold the same instances.
    /// </summary>
    List<PayslipDisplayViewModel> loadedPayslips = [];
    ObservableCollection<PayslipDisplayViewModel> payslips = [];

    bool isConfirmingDelete;
    
    public bool IsConfirmingDelete
    {
        get { return isConfirmingDelete; }
        private set 
        {
            isConfirmingDelete = value;
            RaisePropertyChanged(nameof(IsConfirmingDelete));
        }
    }
   
    /// <summary>
    /// With a payslip, it opens that payslip in the editor and makes it the whole selection. With
    /// null, it clears the editor and the selection and shows the overview only if anything is
    /// loaded. Either way the state is marked clean and pending confirmations close.
    /// </summary>
    public void LoadPayslip(PayslipDisplayViewModel p)
    {
        selectedPayslip = p;
        if (selectedPayslip != null)
        {
            CurrentPayslip.Clear();
            CurrentPayslip.Load(selectedPayslip);
            selectedVMs = [selectedPayslip];
            PayslipLoaded = true;
            SelectedPayslipCount = 1;
            AbaState = false;
            OverviewState = false;
        }
        else
        {
            selectedVMs = [];
            CurrentPayslip.Clear();
            PayslipLoaded = false;
            SelectedPayslipCount = 0;
            AbaState = false;
            OverviewState = loadedPayslips.Count > 0;
        }
        RaisePropertyChanged(nameof(SelectedPayslipCount));
        makeDirty(false);
    }

    PayslipDisplayViewModel selectedPayslip;
    bool isloadingcontractors;
    
    /// <summary>
    /// LoadPayslip(null) must run first, because it empties selectedVMs, which are then replaced.
    /// The count enumerates the given sequence.
    /// </summary>
    public void SelectPayslips(IEnumerable<PayslipDisplayViewModel> payVMs)
    {
        LoadPayslip(null);
        selectedVMs = payVMs;
        SelectedPayslipCount = selectedVMs.Count();
        RaisePropertyChanged(nameof(SelectedPayslipCount));
        makeDirty(false);
    }

    /// <summary>
    /// Besides setting the flag, this re-checks every action command and closes the delete,
    /// payslip-email and contractor-email prompts, so a confirmation cannot act on inputs that
    /// changed after it was raised.
    /// </summary>
    void makeDirty(bool dirty = true)
    {
        dirtyVars = dirty;
        RunReportsCommand.RaiseCanExecuteChanged();
        RunPayslipsCommand.RaiseCanExecuteChanged();
        EmailPayslipsCommand.RaiseCanExecuteChanged();
        EmailContractorCommand.RaiseCanExecuteChanged();
        GotoAbaStateCommand.RaiseCanExecuteChanged();
        MakeAbaCommand.RaiseCanExecuteChanged();
        MakeAbaSelectedCommand.RaiseCanExecuteChanged();
        DeletePayslipsCommand.RaiseCanExecuteChanged();
        IsConfirmingDelete = false;
        IsConfirmingPayslipEmails = false;
        IsConfirmingContractorEmails = false;
    }
    
    /// <summary>
    /// Ids from this selection are what selected-email, selected-ABA and delete send.
    /// </summary>
    IEnumerable<PayslipDisplayViewModel> selectedVMs = [];
    
    // HOSTS
    public DelegateCommand<string> SelectHostCommand { get; private set; }
    public DelegateCommand<LocationItemDisplayVM> SelectLocationCommand { get; private set; }

    /// <summary>
    /// Rebuilds the visible list from every loaded payslip that was at the given host, matched
    /// against the current organisation code.
    /// </summary>
    void ExecuteSelectHost(string host)
    {
        var pays = loadedPayslips.Where(p => p.WasAtHost(host, farmApp.Org.Code)).ToList();
        payslips.Clear();
        foreach (var pay in pays)
        {
            payslips.Add(pay);
        }
    }
    
    /// <summary>
    /// A null item leaves the visible list empty. A Region matches any of its location ids and a
    /// Location matches its own id; any other Thing also leaves the list empty.
    /// </summary>
    void ExecuteSelectLocation(LocationItemDisplayVM item)
    {
        payslips.Clear();
        if (item == null)
        {
            return;
        }
        List<PayslipDisplayViewModel> pays = [];
        switch (item.Thing)
        {
            case Region r:
                pays = loadedPayslips.Where(p => p.WasAtRegion(r.GetLocationIds())).ToList() ;
                break;
            case Location l:
                pays = loadedPayslips.Where(p=>p.WasAtLocation(l.Id)).ToList();
                break;
        }
        
        foreach (var pay in pays)
        {
            payslips.Add(pay);
        }
    }
    
    /// <summary>
    /// Resets the panels and lists, reloads contractors and then runs one of three queries: the
    /// employee id if it is positive, else the selected contractor if it is not the placeholder,
    /// else the date range alone. It then builds the display rows, fills both lists and the host
    /// tree, raises the totals and marks the state clean.
    /// </summary>
    async void ExecuteLoadPayslips()
    {
        if (IsLoading)
        {
            return;
        }
        Message = null;
        IsLoading = true;
        AbaState = false;
        OverviewState = true;
        HasDataErrors = false;
        PayslipLoaded = false;
        clearPayslips();
        
       
        
        // First load the contractors ( and filter them for the period we want to search)
        var contractorResult = await LoadContractors();
        // Fails with "double up" if another contractor reload is still running, for example one
        // started by the start-date setter.
        if (!contractorResult.Item1)
        {
            Message = "Could not load contractors. " + contractorResult.Item2;
            IsLoading = false;
            return;
        }
        
        ResultMessage<List<PayslipYtd>> payResult;
       
        // if employee id then ignore contractor selection and just search for employee. 
        if (SearchId != null && SearchId > 0)
        {
            payResult = await payslipQuery.GetPayslipYtds(SelectedStartDate, SelectedEndDate,SearchId.Value);
        } 
        else if (ContractorToSearch != emptyContractor)
        {
            payResult = await payslipQuery.GetPayslipYtdsForContractor(SelectedStartDate, SelectedEndDate,  ContractorToSearch.Id);
        }
        else  // otherwise search just on the dates
        {
            payResult = await payslipQuery.GetPayslipYtds(SelectedStartDate, SelectedEndDate);
        }
        
        
        
        if (payResult.FailedOrNull)
        {
            Message = "Could not get payslips. " + payResult.Message;
            IsLoading = false;
            return;
        }
        var results = new List<PayslipDisplayViewModel>();
        
        
        foreach (var payslip in payResult.Result)
        {
            try
            {
                var p = PayslipDisplayViewModel.FromPayslip(payslip, Contractors.ToList(), itemTypes, allActivities, 
                    allLocations, allDivisions);
                results.Add(p);
             }
            catch (Exception ex)
            {
                Message = $"Problem displaying payslip {payslip.PayslipId}. {ex.Message}";
                IsLoading = false;
            }
        }
        
        
        // Cleared again just before filling so both lists start empty, whatever ran during the
        // awaits, such as the CurrentChanged handler that rebuilding Contractors triggers.
        clearPayslips();
        foreach (var result in results)
        {
            payslips.Add(result);
            loadedPayslips.Add(result);
        }

        // load the host and regions
       var locIds = loadedPayslips.SelectMany(a => a.PayslipItems).Where(a => a.Location != null)
            .Select(a => a.Location.Id).Distinct();
       var allDts = allLocations.Where(a => locIds.Contains(a.Id));
        var hostfarms = Location.GetHostOrgs(allDts, farmApp.Org.Code) ;
        assemble(hostfarms);
        OnPropertyChanged(nameof(TotalGross));
        OnPropertyChanged(nameof(TotalTax));
        OnPropertyChanged(nameof(TotalNet));
        IsLoading = false;
        makeDirty(false);
        OverviewState = true;
    }
    
    /// <summary>
    /// Uses the setters, so contractors reload and the state is marked dirty. The end is then
    /// forced to the start plus six days, replacing whatever the start setter left.
    /// </summary>
    void ExecuteNextWeek()
    {
        var oldStart = YummyWeek.FromDate(selectedStartDate);
        SelectedStartDate = oldStart.GetNextWeek().Date;
        SelectedEndDate = SelectedStartDate.AddDays(6);
        clearPayslips();
      
        Message = null;
    }

    /// <summary>
    /// Mirrors ExecuteNextWeek with the previous payroll week.
    /// </summary>
    void ExecutePreviousWeek()
    {
        var oldStart = YummyWeek.FromDate(selectedStartDate);
        SelectedStartDate = oldStart.GetLastWeek().Date;
        SelectedEndDate = SelectedStartDate.AddDays(6);
        clearPayslips();
   
        Message = null;
    }

    /// <summary>
    /// Loading is refused when the start is after the end, when a real contractor and a positive
    /// employee id are both set, or while a load is already running.
    /// </summary>
    bool CanLoadPayslips()
    {
        var d = SelectedStartDate;
        var e = SelectedEndDate;
        
        if (SelectedStartDate > SelectedEndDate)
        {
            return false;
        }

        // With searchId null, the comparison with zero is false, so a contractor alone is
        // accepted.
        if (ContractorToSearch != null && ContractorToSearch != emptyContractor && searchId > 0)
        {
            return false;
        }

        if (IsLoading )
        {
            return false;
        }
      
        
        return true;
    }

    /// <summary>
    /// Saves through the mediator, then fetches the payslip again and replaces its row in both
    /// lists with freshly built rows, one instance per list. It then publishes "index:n" with the
    /// row's position in the visible list. Single requires the id to appear exactly once in each
    /// list.
    /// </summary>
    async void SavePayslip(PayslipEditViewModel payslip)
    {
        CurrentPayslip.Message = "Saving changes...";
        CurrentPayslip.IsWorking = true;
        var cmd = new SavePayslipChangesCommand(Guid.NewGuid(), payslip.ToPayslip());
        var result = await mediator.SendAsync(cmd);
        if (result.Success)
        {
            CurrentPayslip.Message = "Saved. Refreshing...";
            var refreshResult = await payslipQuery.GetPayslipYtd(payslip.PayslipId);
            if (refreshResult.SuccessWithValue)
            {
                var index = loadedPayslips.IndexOf(loadedPayslips.Single(a =>a.PayslipId == payslip.PayslipId));
                loadedPayslips[index] = PayslipDisplayViewModel.FromPayslip(refreshResult.Result, Contractors.ToList(), itemTypes, 
                    allActivities, allLocations, allDivisions);
                var newIndex = payslips.IndexOf(payslips.Single(a=>a.PayslipId == payslip.PayslipId));
                payslips[newIndex] = PayslipDisplayViewModel.FromPayslip(refreshResult.Result,Contractors.ToList(), itemTypes, 
                    allActivities, allLocations, allDivisions);
                messageSubject.OnNext($"index:{newIndex}"); 
            }
            else
            {
                CurrentPayslip.Message = "Payslip saved, but load failed: " + refreshResult.Message;
            }
        }
        else
        {
            CurrentPayslip.Message = $"Error saving payslip {payslip.PayslipId}. {result.Message}";
            logger.Error(Message);
        }

        CurrentPayslip.IsWorking = false;
        
        await Task.Delay(4000);
        CurrentPayslip.Message = null;
        
    }

    /// <summary>
    /// On success it updates the row from the command and then moves on to the next payslip if one
    /// follows. On failure it shows a retry hint for two seconds.
    /// </summary>
    async void FinalisePayslip(int payslipId)
    {
        CurrentPayslip.IsWorking = true;
        var cmd = new FinalisePayslipCommand(Guid.NewGuid(),payslipId);
        var result = await mediator.SendAsync(cmd );
        if (result.Success)
        {
            CurrentPayslip.Finalised = true;
            var vm = payslips.Single(a => a.PayslipId == payslipId);
            vm.Apply(cmd);
            NextPayslip(payslipId);
        }
        else
        {
            CurrentPayslip.Message = string.Format("Could not finalise payslip {0}, try again", payslipId);
            await Task.Delay(2000);
            CurrentPayslip.Message = null;
        } 
        CurrentPayslip.IsWorking = false;
    }

    /// <summary>
    /// Same as finalise but leaves the selection where it is.
    /// </summary>
    async void UnfinalisePayslip(int payslipId)
    {
        CurrentPayslip.IsWorking = true;
        var cmd = new UnfinalisePayslipCommand(Guid.NewGuid(),payslipId);
        var result = await mediator.SendAsync(cmd );
        if (result.Success)
        {
            CurrentPayslip.Finalised = false;
            var vm = payslips.Single(a => a.PayslipId == payslipId);
            vm.Apply(cmd);
        }
        else
        {
            CurrentPayslip.Message = string.Format("Could not unfinalise payslip {0},try again", payslipId);
            await Task.Delay(2000);
            CurrentPayslip.Message = null;
        }
        CurrentPayslip.IsWorking = false;
    }
    
    /// <summary>
    /// Sends a one-id email command; the editor stays busy until the four-second message clears.
    /// </summary>
    async void EmailPayslip(int payslipId)
    {
        CurrentPayslip.IsWorking = true;
        var cmd = new EmailSomePayslipsCommand(Guid.NewGuid(), [payslipId]);
        var result = await mediator.SendAsync(cmd);
        if (result.Success)
        {
            CurrentPayslip.Message = "Emailing payslip...";
        }
        else
        {
            CurrentPayslip.Message = "Ran into a problem. " + result.Message;
        }
        await Task.Delay(4000);
        CurrentPayslip.Message = null;
        CurrentPayslip.IsWorking = false;
    }
    

    /// <summary>
    /// The id is not used; the open payslip, if any, is rendered and opened.
    /// </summary>
    async void PDFPayslip(int payslipId)
    {
        CurrentPayslip.Message = "saving as PDF";
        CurrentPayslip.IsWorking = true;
        if (selectedPayslip != null)
        {
            await RunPayslip(selectedPayslip);
        }
        CurrentPayslip.Message = null;
        CurrentPayslip.IsWorking = false;
    }

    /// <summary>
    /// Generates the piecework record, fetches the payslip again, replaces its row in both lists
    /// and reloads the editor from the new visible row.
    /// </summary>
    async void LoadPieceworkRecord(PayslipEditViewModel payslip)
    {
        CurrentPayslip.IsWorking = true;
        var cmd = new GeneratePayslipPieceworkRecordCommand(Guid.NewGuid(), payslip.PayslipId, payslip.EmployeeId,
            payslip.PayPeriodStart, payslip.PayPeriodEnd);
        var result = await mediator.SendAsync(cmd);
        if (result.Success)
        {
            CurrentPayslip.Message = "Creating piecework record...";
           var refreshResult = await payslipQuery.GetPayslipYtd(payslip.PayslipId);
           if (refreshResult.SuccessWithValue)
            {
                var index = loadedPayslips.IndexOf(loadedPayslips.Single(a =>a.PayslipId == payslip.PayslipId));
                loadedPayslips[index] = PayslipDisplayViewModel.FromPayslip(refreshResult.Result, Contractors.ToList(), itemTypes, 
                    allActivities, allLocations, allDivisions);
                var newIndex = payslips.IndexOf(payslips.Single(a=>a.PayslipId == payslip.PayslipId));
                payslips[newIndex] = PayslipDisplayViewModel.FromPayslip(refreshResult.Result,Contractors.ToList(), itemTypes, 
                    allActivities, allLocations, allDivisions);
                OnPropertyChanged("payslips");
                CurrentPayslip.Load(payslips[newIndex] );
                OnPropertyChanged(nameof(CurrentPayslip));
            }
            else
            {
                CurrentPayslip.Message = "Load failed: " + refreshResult.Message;
            }
        }
        else
        {
            CurrentPayslip.Message = "Ran into a problem. " + result.Message;
        }
        CurrentPayslip.IsWorking = false;
    }

    /// <summary>
    /// On success it removes the payslip from both lists. It then passes an empty failed result to
    /// PayslipLoadedHandler, which closes the editor when its PayslipId is 0 after Clear. The
    /// success text then replaces the handler's message.
    /// </summary>
    async void DeletePayslip(int payslipId)
    {
        CurrentPayslip.IsWorking = true;
        var cmd = new DeletePayslipCommand(Guid.NewGuid(),payslipId);
        var result = await mediator.SendAsync(cmd );
        if (result.Success)
        {
            CurrentPayslip.Clear();
            payslips.Remove(payslips.Single(a => a.PayslipId == payslipId));
            loadedPayslips.Remove(loadedPayslips.Single(a => a.PayslipId == payslipId));
            PayslipLoadedHandler(ResultMessage.Fail(""));
            Message = String.Format("Payslip {0} successfully deleted", payslipId);
            
        }
        else
        {
            Message = String.Format("Deletion of payslip {0} failed, try again", payslipId );
        }
        CurrentPayslip.IsWorking = false;
    }

    /// <summary>
    /// Publishes "next" when a row follows the given one. If the id is not in the list, IndexOf
    /// returns -1 and 0 is below the count, so "next" is still published.
    /// </summary>
    void NextPayslip(int payslipId) 
    {
        if(Payslips.Count != 0 && payslips.IndexOf(payslips.SingleOrDefault(a => a.PayslipId == payslipId)) + 1 < payslips.Count)
        {
            messageSubject.OnNext("next");
            return;
        }
    }

    /// <summary>
    /// Publishes "previous" only when a row precedes the given one; an id that is first or missing
    /// gives an index below zero.
    /// </summary>
    void PreviousPayslip(int payslipId)
    {
        if(payslips.Count != 0 && payslips.IndexOf(payslips.SingleOrDefault(a => a.PayslipId == payslipId)) - 1 >= 0)
        {
            messageSubject.OnNext("previous");
            return;
        }
    }

    /// <summary>
    /// A failed result keeps the editor open unless it holds no payslip id, and shows the result's
    /// message.
    /// </summary>
    async void PayslipLoadedHandler(ResultMessage result)
    {
        if (result.Success)
        {
            PayslipLoaded = true;
        }
        else
        {
            if (CurrentPayslip.PayslipId == 0)
            {
                PayslipLoaded = false;
            }
            Message = result.Message;
        }
        
    }

    /// <summary>
    /// Loads contractors and the lookup lists concurrently. If both fail, the second error message
    /// replaces the first. An exception returns false without refreshing the editor's lists;
    /// otherwise the editor gets the new lists even when one load reported failure.
    /// </summary>
    async Task<bool> LoadListsAsync()
    {
        bool loaded;
        try
        {
            var loadContractors = LoadContractors(true);
            var loadThings = LoadThings();
            await Task.WhenAll(loadContractors, loadThings);
            var res1 = await loadContractors;
            var res2 = await loadThings;
            if (!res1.Item1 )
            {
                Message = "Error: " + res1.Item2;
            }

            if (!res2.Item1 )
            {
                
                Message = "Error: " + res2.Item2;
            }
          
            loaded = res1.Item1 && res2.Item1;
        }
        catch (Exception ex)
        {
             Message = "Error: " +ex.Message;
             return false;
        }
        CurrentPayslip.RefreshLists(allContractors, itemTypes, allActivities, allLocations);
        return loaded;
    }

    Contractor[] allContractors;
    readonly object lockObject = new object();

    /// <summary>
    /// The lock guards only the in-progress flag, and a second concurrent caller gets (false,
    /// "double up"). The cache is fetched when it is empty or refresh is set. Contractors is
    /// rebuilt with the placeholder first, and the previous choice is selected again by id, falling
    /// back to the placeholder.
    /// </summary>
    async Task<(bool, string)> LoadContractors(bool refresh = false)
    {
        lock (lockObject)
        {
            if (isloadingcontractors)
            {
                return (false,"double up");
            }
            isloadingcontractors = true;
        }
        var selectedContractorId = ContractorToSearch?.Id;
        
        if ( Contractors == null)
        {
            Contractors = [];
        }
        else
        {
            Contractors.Clear();
        }
        
        var contractorToAdd = new  List<Contractor>();
        try 
        {
             // Get the list of contractors
            
            if (allContractors == null | refresh)
            {
                var contractors = await contractorQuery.GetAllAsync();
                allContractors = contractors.OrderBy(a =>a.ContractorName).ToArray();
            }
            if (farmBusiness == null | refresh)
            {
              farmBusiness =   await contractorQuery.GetPrimaryCompanyAsync();
            }
        }
        catch (Exception ex)
        {
           // Resetting the flag keeps later calls from being refused; Contractors stays empty
           // after this failure.
           isloadingcontractors = false;
           return (false, ex.Message);
        }
        Contractors.Add(emptyContractor);
        foreach (var contractor in allContractors)  // filter on active contrators now done in CollectionView filter
        {
            Contractors.Add(contractor);
        }

        OnPropertyChanged(nameof(Contractors));
        // Refresh reapplies the start-date filter to the rebuilt list.
        ContractorsCV.Refresh();
        var selectedContractor = allContractors.FirstOrDefault(a=>a.Id == selectedContractorId);
        // Going through the setter marks the state dirty and re-checks the load command.
        ContractorToSearch = selectedContractor == null ? emptyContractor : selectedContractor ;
        OnPropertyChanged(nameof(ContractorToSearch));
        isloadingcontractors = false;
        return (true, null);
    }

    /// <summary>
    /// One shared placeholder with Id -1 and name "All". Loading compares it by reference, while
    /// the email and delete paths test for a negative Id.
    /// </summary>
    private static Contractor emptyContractor = Contractor.CreateEmpty(-1, "All");

    /// <summary>
    /// IsLoading stays true while the lists load, which disables loading and reports, then the
    /// panels are reset.
    /// </summary>
    public override async void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        IsLoading = true;

        await LoadListsAsync();
       
        IsLoading = false; 
        PayslipLoaded = false;
        HasDataErrors = false;
        AbaState = false;
        OverviewState = false;
        
    }

    /// <summary>
    /// Four lookups run concurrently. Organisation summaries are fetched afterwards because they
    /// need the distinct org codes of the loaded locations. It returns success whenever it
    /// completes, and exceptions reach the catch in LoadListsAsync.
    /// </summary>
    async Task<(bool Success, string Message)> LoadThings()
    {
        var loadActivities = workQuery.GetActivitiesAsync();
        var loadLocations = locationQuery.GetAllAsync();
        var loadTypes = payslipQuery.GetPayslipItemTypes();
        var loadDivisions = divisionQuery.GetAllAsync();
       
        await Task.WhenAll(loadActivities, loadLocations, loadTypes, loadDivisions  );
        allActivities = (await loadActivities).ToArray();
        allLocations = (await loadLocations).ToArray();
        itemTypes = (await loadTypes).Result.ToArray();
        allDivisions = (await loadDivisions).ToArray();
        var allOrgCodes = allLocations.Select(a=>a.OrgCode).Distinct();
        var organisations = await orgQuery.GetSummsAsync(allOrgCodes);
        allOrganisations = organisations.ToArray();
        
        return (true, null);
    }

    PayslipItemType[] itemTypes;
    TimesheetActivity[] allActivities;
    Location[] allLocations;
    Division[] allDivisions;
    OrgSumm[] allOrganisations;

    /// <summary>
    /// Also fires when LoadContractors clears and rebuilds Contractors.
    /// </summary>
    private void ContractorsCV_CurrentChanged(object sender, EventArgs e)
    {
        clearPayslips();
        Message = null;
        OverviewState = false;
    }

    /// <summary>
    /// Empties both payslip lists and the host tree, but leaves the selection and the editor as
    /// they are.
    /// </summary>
    void clearPayslips()
    {
        payslips.Clear();
        loadedPayslips.Clear();
        WorkHosts.Clear();;
    }
    
    /// <summary>
    /// The cached contractors and lookups are kept; the next OnNavigatedTo fetches them again with
    /// refresh set.
    /// </summary>
    public override void OnNavigatedFrom()
    {
        base.OnNavigatedFrom();
        CurrentPayslip.Clear();
        clearPayslips();
        Contractors.Clear();
        PayslipLoaded = false;
        HasDataErrors = false;
        AbaState = false;
        OverviewState = false;
    }

    /// <summary>
    /// Clicking the column already sorted ascending sorts it descending; any other click sorts that
    /// column ascending. Only one sort key is kept, for example ascending on the same column, then
    /// descending, then ascending again.
    /// </summary>
    void ExecuteSortBy(string sort)
    {
        var dir = ListSortDirection.Ascending;
        if (Payslips.SortDescriptions.Any(s => s.PropertyName == sort && s.Direction == ListSortDirection.Ascending))
        {
            dir = ListSortDirection.Descending;
        }
        Payslips.SortDescriptions.Clear();
        Payslips.SortDescriptions.Add(new SortDescription(sort, dir));
    }

    /// <summary>
    /// Only opens the delete confirmation after the single-week check.
    /// </summary>
    void ExecuteDeletePayslips()
    {
        if (!CanDeletePayslips())
        {
            Message = "Please select a single payroll week then load";
            return;
        }
            IsConfirmingDelete = true;
    }

    /// <summary>
    /// Sends the week start, the contractor id (null for the placeholder) and the selected ids,
    /// then closes the prompt whatever the result.
    /// </summary>
    async void ExecuteConfirmDelete()
    {
        if (!CanDeletePayslips())
        {
            Message = "Load a single payrun";
            return;
        }
        var contractor = ContractorToSearch;
        int? conId = null;
        if (contractor != null && contractor.Id >= 0)
        {
            conId = contractor.Id;
        }
        var week = YummyWeek.FromDate(selectedStartDate);
        // Only the ids from the current selection are sent. Opening a single row makes that row
        // the selection.
        var payIds = selectedVMs.Select(a => a.PayslipId).ToArray();
        var cmd = new DeleteSomePayslipsCommand(Guid.NewGuid(), week.Date,conId,payIds);
        Message = "Deleting...";
        var result = await mediator.SendAsync(cmd);
        if (result.Success)
        {
            Message = "Deleted.";
        }
        else
        {
            Message = result.Message;
        }
        
        IsConfirmingDelete = false;
    }

    void ExecuteCancelDelete()
    {
        IsConfirmingDelete = false;
        Message = "";
    }

    /// <summary>
    /// Uses the same single-week and pay-period checks as emailing but needs no contractor.
    /// </summary>
    bool CanDeletePayslips()
    {
        if ( payslips.Count == 0)
        {
            return false;
        }
        var week = YummyWeek.FromDate(selectedStartDate);
        if (week.Date != selectedStartDate.Date || week.Date.AddDays(6) != selectedEndDate.Date)
        {
            return false;
        }

        if (!payslips.All(a=>a.PayPeriodStart.Date == week.Date))
        {
            return false;
        }
        return true;
    }

    
    /// <summary>
    /// Adds one WorkHostVM per host, with the count of loaded payslips at that host and child items
    /// built from its regions.
    /// </summary>
    void assemble(IEnumerable<HostFarm> hosts)
    {
        var ho = farmApp.Org;
        WorkHosts.Clear();
        foreach (var host in hosts)
        {
          var items = new List<LocationItemDisplayVM>();

          assembleRegions(host.Regions, items );
          var regionItem = new WorkHostVM(
                host.HostCode,
                host.HostCode,
                loadedPayslips.Count(p=>p.WasAtHost(host.HostCode, ho.Code))
                    ,items);
         WorkHosts.Add(regionItem);
        }
    }

    /// <summary>
    /// Adds one entry per location with its id, name, the Location itself and how many loaded
    /// payslips were there.
    /// </summary>
    void assembleLocations(IEnumerable<Location> locations, List<LocationItemDisplayVM> items)
    {
        foreach (var loc in locations)
        {
            items.Add(new (loc.Id, loc.LocationName,loc, loadedPayslips.Count(p=>p.WasAtLocation( loc.Id))));
        }
    }

    /// <summary>
    /// Region headers appear only when there is more than one region and at least one region has
    /// several locations; otherwise only location entries are added. For example, two regions with
    /// one location each give a flat list. A header carries no id and the Region itself, so
    /// ExecuteSelectLocation takes its Region case.
    /// </summary>
    void assembleRegions(IEnumerable<Region> regions, List<LocationItemDisplayVM> items)
    {
         var moreThanOne = regions.All(r => r.Locations.Count() == 1) == false && regions.Count() > 1;
        foreach (var reg in regions)
        {
            if (moreThanOne)
            {
                items.Add(new (null , reg.RegionName, reg, loadedPayslips.Count(p=>p.WasAtRegion(reg.Locations.Select(l=>l.Id).ToArray()) ) ));
            }
            assembleLocations(reg.Locations, items);
        }
    }
}
