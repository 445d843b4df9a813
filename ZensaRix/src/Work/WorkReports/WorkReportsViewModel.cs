/*
 * Builds a payroll export of pay items as a CSV file and lets the user edit the text templates and
 * lookup mappings that shape each exported line. OnNavigatedTo loads the lookup data (locations,
 * divisions, activities, contractors and others) and then rebuilds the editable mapping rows and
 * templates from stored settings, falling back to local user config. RunQuery fetches pay items
 * for the chosen period and employer, filters them by the selected report domain, and collapses
 * them in two passes: Normalise turns pay items into report rows via FillTemplate, and
 * GroupAndSortItems merges those rows. The mapping rows and template properties are shared state
 * read by both the save path and the export path.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Yummy;
using Yummy.App;
using GalviVan.Lists;
using GalviVan.UI;
using Yummy.Contractors;
using Yummy.Employees;  
using Yummy.Work;
using Yummy.List;
using ZensaRix.CommonViews;
using Yummy.Performance;
using Yummy.Packing;
using Yummy.Packing.PunnetIssue;
using Yummy.Payroll;
using Yummy.Picking;
using Yummy.Types;
using Yummy.WpfShell.Common;
using Yummy.Serialisation;


namespace ZensaRix.Work.WorkReports
{


    public class WorkReportsViewModel : NavigationViewModelBase
    {      

        private readonly IMessageStream messageStream; 
        private readonly IEmployeeClient employeeQuery;
        private readonly IContractorQuery contractorQuery;
        private readonly FarmAppSettings appSettings;
        private readonly IAppConfig localUserConfig;
        private readonly ILocationQuery locationQuery;
        private readonly IPickingQuery pickingQuery;
        private readonly TrayDefinitionLocalQuery tdefQuery;
        private readonly IPerformanceQuery performanceQuery;
        private readonly ITrayPackingQuery packingQuery;
        private readonly IPunnetIssueQuery punnetIssueQuery;
        private readonly IPunnetTypeQuery punnetTypeQuery;
        private readonly ICultivarQuery cultivarQuery;
        private readonly IPayItemQuery payItemLiveQuery;
        private readonly IWorkQuery workQuery;
        private readonly IDivisionQuery divisionQuery;
        private readonly IAppSettingsQuery appSettingsQuery;
        /// <summary>
        /// Holds the report date range; created once per instance, so the range the user picks
        /// survives repeated navigation.
        /// </summary>
        private readonly PeriodViewModel periodVM;
        /// <summary>
        /// The same BSON serializer writes the mapping dictionaries in saveMyobExportTemplate and
        /// reads them back in LoadMappings, so both sides must keep using it for stored strings to
        /// round-trip.
        /// </summary>
        private readonly Yummy.Serialisation.IYummySerializer serializer;

        /// <summary>
        /// Set on the first OnNavigatedTo so the period is defaulted to today only once.
        /// </summary>
        private bool hasBegun; 

        /// <summary>
        /// Sets up the same commands, period and loading view models as the main constructor but
        /// receives no query services, and RunQueryCommand here has no can-execute check.
        /// </summary>
        public WorkReportsViewModel()
        {
            periodVM = new PeriodViewModel();
            LoadingVM = new LoadingViewModel();
            CurrentReportDomain = ReportDomain.Totals;
            
            ResetTemplateCommand = new DelegateCommand<string>(ExecuteResetTemplateCommand);
            ResetMappingCommand = new DelegateCommand<IFieldMapping>(ExecuteResetMappingCommand); 
            SaveMappingsCommand = new DelegateCommand(ExecuteSaveMappingsCommand);
            SaveTemplatesCommand = new DelegateCommand(ExecuteSaveTemplatesCommand);
            RunQueryCommand = new DelegateCommand(RunQuery);

            serializer = Yummy.Serialisation.Utils.GetSerializer(SerializationMethod.PluginBSON);
        }

        
        public WorkReportsViewModel(IMessageStream messageStream, IPayItemQuery payItemLiveQuery, 
            IWorkQuery workQuery, IDivisionQuery divisionQuery, IEmployeeClient employeeQuery, 
            IContractorQuery contractorQuery,
            FarmAppSettings appSettings, IAppConfig localUserConfig, ILocationQuery locationQuery,
            IPickingQuery pickingQuery, TrayDefinitionLocalQuery tdefQuery,
            IPerformanceQuery performanceQuery, ITrayPackingQuery packingQuery, IPunnetIssueQuery punnetIssueQuery,
            IPunnetTypeQuery punnetTypeQuery, ICultivarQuery cultivarQuery)
        {
            this.messageStream = messageStream; 
            this.payItemLiveQuery = payItemLiveQuery;
            this.workQuery = workQuery;
           
            this.employeeQuery = employeeQuery;
            this.contractorQuery = contractorQuery;
            this.appSettings = appSettings;
            // Settings reads and writes go through this query taken from the injected settings
            // object rather than a separate parameter.
            this.appSettingsQuery = appSettings.AppSettingsQuery;
            this.localUserConfig = localUserConfig;

            this.locationQuery = locationQuery;
            this.pickingQuery = pickingQuery;
            this.tdefQuery = tdefQuery;
            
            this.performanceQuery = performanceQuery;
            this.packingQuery = packingQuery;
            this.punnetIssueQuery = punnetIssueQuery;
            this.punnetTypeQuery = punnetTypeQuery;
            this.cultivarQuery = cultivarQuery;

            this.divisionQuery = divisionQuery;

            CurrentReportDomain = ReportDomain.Totals;
            CurrentContractor = null;
            ResetTemplateCommand = new DelegateCommand<string>(ExecuteResetTemplateCommand);
            ResetMappingCommand = new DelegateCommand<IFieldMapping>(ExecuteResetMappingCommand);
            SaveMappingsCommand = new DelegateCommand(ExecuteSaveMappingsCommand);
            SaveTemplatesCommand = new DelegateCommand(ExecuteSaveTemplatesCommand);
            // CanRunQuery ties the command to IsLoading, whose setter re-raises CanExecuteChanged,
            // so the run button is disabled while an export is in progress.
            RunQueryCommand = new DelegateCommand(RunQuery, CanRunQuery);
            periodVM = new PeriodViewModel();
            LoadingVM = new LoadingViewModel();

            serializer = Yummy.Serialisation.Utils.GetSerializer(SerializationMethod.PluginBSON);
        }

       

        public override string Title => "Myob export";

        public PeriodViewModel PeriodVM => periodVM; 
         

        private bool isLoading;
        /// <summary>
        /// Raising RunQueryCommand.RaiseCanExecuteChanged here is what makes bound controls
        /// re-check CanRunQuery each time loading starts or stops.
        /// </summary>
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value; 

                OnPropertyChanged("IsLoading");
                RunQueryCommand.RaiseCanExecuteChanged();
            }
        }

        private string message;
        public string Message
        {
            get => message;
            set
            {
                message = value;
                OnPropertyChanged("Message");
            }
        }



        private ReportDomain currentReportDomain;
        public ReportDomain CurrentReportDomain
        {
            get => currentReportDomain;
            set
            {
                currentReportDomain = value;
                OnPropertyChanged("CurrentReportDomain");
            }
        }
        /// <summary>
        /// Lists every ReportDomain value for binding, so adding an enum member makes it
        /// selectable; RunQuery's switches then treat it as "unknown" and select no items.
        /// </summary>
        public IEnumerable<ReportDomain> ReportDomains => ((ReportDomain[])Enum.GetValues(typeof(ReportDomain))).Cast<ReportDomain>();



        private Contractor currentContractor;
        public Contractor CurrentContractor
        {
            get => currentContractor;
            set
            {
                currentContractor = value;
                OnPropertyChanged("CurrentContractor");
            }
        }

        public LoadingViewModel LoadingVM { get; }
        /// <summary>
        /// Refilled in place by OnNavigatedTo rather than replaced, so bindings to this collection
        /// stay attached.
        /// </summary>
        public ObservableCollection<Contractor> Contractors { get; private set; } = new ObservableCollection<Contractor>();

        /// <summary>
        /// These lookup fields stay null until OnNavigatedTo has awaited its queries; LoadMappings,
        /// Normalise and RunQuery enumerate them and depend on that having run first.
        /// </summary>
        private IEnumerable<Location> locations;

        private IEnumerable<Division> divisions;

        private IEnumerable<TimesheetActivity> activities;

        /// <summary>
        /// The single clock-off activity, held apart because activities excludes it.
        /// </summary>
        private TimesheetActivity clockOffActivity;

        /// <summary>
        /// Subsets of activities chosen by SystemCode; RunQuery uses their ids to split piecework
        /// pay items into picking, packing and other piecework.
        /// </summary>
        private IEnumerable<TimesheetActivity> pickingActivities;
        private IEnumerable<TimesheetActivity> packingActivities;



        private IEnumerable<TrayDefinition> definitions;

        private IEnumerable<Cultivar> cultivars;

        private IEnumerable<PunnetType> punnetTypes;


        private const string templatePrefix = "myobExport";

        /// <summary>
        /// Local user config key for the older template store, read by LoadTemplates when the
        /// settings hold no template.
        /// </summary>
        const string templatesKey = "reportTemplates";


        /// <summary>
        /// Local user config keys used by LoadMappings as the fallback source for each serialized
        /// mapping dictionary.
        /// </summary>
        const string locationsMappingsKey = "locationMappings";
        const string divisionsMappingsKey = "divisionsMappings";
        const string activitiesMappingsKey = "activitiesMappings";
        const string myobJobsMappingsKey = "myobJobsMappings";


        /// <summary>
        /// Each template starts at its default and is replaced by LoadTemplates; the [..] tokens
        /// inside are substituted by FillTemplate per report row.
        /// </summary>
        private string pickingDescriptionTemplate = defaultPickingTemplate;
        public string PickingDescriptionTemplate
        {
            get => pickingDescriptionTemplate;
            set
            {
                pickingDescriptionTemplate = value;
                OnPropertyChanged("PickingDescriptionTemplate");
            }
        }

        private string packingDescriptionTemplate = defaultPackingTemplate;
        public string PackingDescriptionTemplate
        {
            get => packingDescriptionTemplate;
            set
            {
                packingDescriptionTemplate = value;
                OnPropertyChanged("PackingDescriptionTemplate");
            }
        }

        private string pieceworkDescriptionTemplate = defaultPieceworkTemplate;
        public string PieceworkDescriptionTemplate
        {
            get => pieceworkDescriptionTemplate;
            set
            {
                pieceworkDescriptionTemplate = value;
                OnPropertyChanged("PieceworkDescriptionTemplate");
            }
        }

        private string hourlyDescriptionTemplate = defaultHourlyTemplate;
        public string HourlyDescriptionTemplate
        {
            get => hourlyDescriptionTemplate;
            set
            {
                hourlyDescriptionTemplate = value; 
                OnPropertyChanged("HourlyDescriptionTemplate");
            }
        }

        private string employeeDetailsTemplate = defaultEmployeeDetailsTemplate;
        public string EmployeeDetailsTemplate
        {
            get => employeeDetailsTemplate;
            set
            {
                employeeDetailsTemplate = value; 
                OnPropertyChanged("EmployeeDetailsTemplate");
            }
        }



        /// <summary>
        /// Created lazily in LoadMappings; each row pairs a lookup key and display name with a
        /// user-entered mapping that FillTemplate prefers over the raw name.
        /// </summary>
        public ObservableCollection<ReportFieldMapping<int>> LocationMappings { get; private set; }
        public ObservableCollection<ReportFieldMapping<string>> DivisionMappings { get; private set; }
        public ObservableCollection<ActivityMapping> ActivityMappings { get; private set; }






        public DelegateCommand<string> ResetTemplateCommand { get; private set; }
        public DelegateCommand<IFieldMapping> ResetMappingCommand { get; private set; }
        public DelegateCommand SaveMappingsCommand { get; private set; }
        public DelegateCommand SaveTemplatesCommand { get; private set; }
        public DelegateCommand RunQueryCommand { get; private set; }

        /// <summary>
        /// The command parameter selects which template to restore; a string matching no case
        /// leaves every template unchanged.
        /// </summary>
        private void ExecuteResetTemplateCommand(string type)
        {
            switch (type)
            {
                case "Picking":
                    PickingDescriptionTemplate = defaultPickingTemplate;
                    break;
                case "Packing":
                    PackingDescriptionTemplate = defaultPackingTemplate;
                    break;
                case "Hourly":
                    HourlyDescriptionTemplate = defaultHourlyTemplate;
                    break;
                case "Piecework":
                    PieceworkDescriptionTemplate = defaultPieceworkTemplate;
                    break;
                case "Employee":
                    EmployeeDetailsTemplate = defaultEmployeeDetailsTemplate;
                    break;
                default:
                    break;

            }

        }

        /// <summary>
        /// Clearing to null makes FillTemplate fall back to the raw name and saveMyobExportTemplate
        /// drop the entry, because both skip null or blank mappings.
        /// </summary>
        private void ExecuteResetMappingCommand(IFieldMapping mapping)
        {
            if (mapping != null)
            {
                mapping.Mapping = null;
            }
        }

        /// <summary>
        /// Both save commands run the same routine, so saving either mappings or templates stores
        /// the whole export template.
        /// </summary>
        private async void ExecuteSaveMappingsCommand()
        {
            await saveMyobExportTemplate();
        }

        private async void ExecuteSaveTemplatesCommand()
        {
            await saveMyobExportTemplate();
        }

        /// <summary>
        /// Collects the current templates and non-blank mappings into one MyobExportTemplate and
        /// places it on the loaded settings, replacing the stored one only when it differs.
        /// </summary>
        private async Task saveMyobExportTemplate()
        {
            // Rows with blank mappings are left out, so after a reload they come back with a null
            // mapping. ToDictionary throws on a repeated key; LoadMappings adds one row per
            // location, division and activity, so keys repeat only if the lookup data does.
            Dictionary<int, string> locationMappings = LocationMappings.Where(a => !string.IsNullOrWhiteSpace(a.Mapping)).ToDictionary(a => a.Key, a => a.Mapping);
            Dictionary<string, string> divisionMappings = DivisionMappings.Where(a => !string.IsNullOrWhiteSpace(a.Mapping)).ToDictionary(a => a.Key, a => a.Mapping);
            // Each ActivityMapping feeds two dictionaries keyed by activity id: one for the
            // description override and one for the job code.
            Dictionary<int, string> activityDescriptionMappings = ActivityMappings.Where(a => !string.IsNullOrWhiteSpace(a.DescriptionMapping.Mapping)).ToDictionary(a => a.ActivityId, a => a.DescriptionMapping.Mapping);
            Dictionary<int, string> activityJobMappings = ActivityMappings.Where(a => !string.IsNullOrWhiteSpace(a.JobMapping.Mapping)).ToDictionary(a => a.ActivityId, a => a.JobMapping.Mapping);


            // Each dictionary is stored as a serialized string, the form LoadMappings later
            // deserializes from LocationMappingString and the related properties.
            var locationsDictionary = serializer.SerializeToString(locationMappings);
            var divisionsDictionary = serializer.SerializeToString(divisionMappings);
            var activitiesDictionary = serializer.SerializeToString(activityDescriptionMappings);
            var jobsDictionary = serializer.SerializeToString(activityJobMappings);

            MyobExportTemplate t = new MyobExportTemplate(PickingDescriptionTemplate, PackingDescriptionTemplate, PieceworkDescriptionTemplate, HourlyDescriptionTemplate,
                EmployeeDetailsTemplate, locationsDictionary, divisionsDictionary, activitiesDictionary, jobsDictionary);

            // When the settings query does not succeed with a value, nothing is assigned.
            var settings = await appSettingsQuery.GetFMSSettings();
            if (settings.SuccessWithValue)
            {
                var a = settings.Result;
                if (a.MyobExportTemplate != t)
                {
                    a.MyobExportTemplate = t;
                }
            }
        }



        /// <summary>
        /// Rebuilds the three mapping collections from the current lookup data, filling in any
        /// stored mappings; it must run after OnNavigatedTo has set locations, divisions and
        /// activities.
        /// </summary>
        private async Task LoadMappings()
        {
            // The collections are created here on first use, with a change notification so bound
            // views pick up the new instances.
            if (LocationMappings == null)
            {
                LocationMappings = new ObservableCollection<ReportFieldMapping<int>>();
                OnPropertyChanged("LocationMappings");
            }
            if (DivisionMappings == null)
            {
                DivisionMappings = new ObservableCollection<ReportFieldMapping<string>>();
                OnPropertyChanged("DivisionMappings");
            }
            if (ActivityMappings == null)
            {
                ActivityMappings = new ObservableCollection<ActivityMapping>();
                OnPropertyChanged("ActivityMappings");
            }

            // Unlike LoadTemplates, this path does not check SuccessWithValue; the
            // null-conditional chain makes a missing result or template fall through to local
            // config.
            var settings = await appSettingsQuery.GetFMSSettings();
            var templates = settings?.Result?.MyobExportTemplate;
            // Each source is chosen separately: a null string in the stored template falls back to
            // its own local config key, so sources can mix.
            string locations = templates?.LocationMappingString ?? localUserConfig.Get(locationsMappingsKey);
            string divisions = templates?.DivisionMappingString ?? localUserConfig.Get(divisionsMappingsKey);
            string activities =  templates?.ActivityMappingString ?? localUserConfig.Get(activitiesMappingsKey);
            string jobs = templates?.JobMappingString ?? localUserConfig.Get(myobJobsMappingsKey);

            // A missing string gives an empty dictionary, so every row is still created, just with
            // a null mapping.
            var locationMappings = locations == null ? new Dictionary<int, string>() : serializer.Deserialize<Dictionary<int, string>>(locations);
            var divisionMappings = divisions == null ? new Dictionary<string, string>() : serializer.Deserialize<Dictionary<string, string>>(divisions);
            var activityMappings = activities == null ? new Dictionary<int, string>() : serializer.Deserialize<Dictionary<int, string>>(activities);
            var jobMappings = jobs == null ? new Dictionary<int, string>() : serializer.Deserialize<Dictionary<int, string>>(jobs);

            // Clearing before refilling keeps the same collection instances, so bindings and any
            // held references remain valid.
            LocationMappings.Clear();
            DivisionMappings.Clear();
            ActivityMappings.Clear();

            // TryGetValue leaves mapping null when a location has no stored entry, which the row
            // treats as unmapped.
            foreach (var loc in this.locations)
            {
                locationMappings.TryGetValue(loc.Id, out string mapping);
                LocationMappings.Add(new ReportFieldMapping<int>(loc.Id, loc.LocationName, mapping));
            }

            foreach (var div in this.divisions)
            {
                divisionMappings.TryGetValue(div.DivisionCode, out string mapping);
                DivisionMappings.Add(new ReportFieldMapping<string>(div.DivisionCode, div.Name, mapping));
            }

            


            // Activity rows follow the order set in OnNavigatedTo: by division code, then
            // description.
            foreach (var act in this.activities)
            {
                activityMappings.TryGetValue(act.Id, out string descriptionMapping);
                jobMappings.TryGetValue(act.Id, out string jobMapping);

                // The label's code part comes from the matched division, so an activity whose code
                // matches no division gets no " : code" suffix.
                Division division = this.divisions.FirstOrDefault(a => act.DivisionCode == a.DivisionCode);  
                string divCode = division?.DivisionCode;
                string divisionNameString;
                // The category is shown in brackets only when it is present and differs from the
                // division name; for example description "Weeding", code "N1", division name
                // "North" and category "Field" gives "Weeding : N1 [Field]", while category
                // "North" gives "Weeding : N1".
                if (string.IsNullOrWhiteSpace(act.Category))
                {
                    divisionNameString = string.Empty;
                }
                else if (act.Category != division?.Name)
                {
                    divisionNameString = $" [{act.Category}]";
                }
                else
                {
                    divisionNameString = string.Empty;
                }


                ActivityMappings.Add(new ActivityMapping(act.Id, act.Description + (string.IsNullOrWhiteSpace(divCode) ? string.Empty : $" : {divCode}") + divisionNameString, descriptionMapping, jobMapping));
            }

            // Raised again after the refill so views bound to the collection properties refresh
            // even when the instances did not change.
            OnPropertyChanged("LocationMappings");
            OnPropertyChanged("DivisionMappings");
            OnPropertyChanged("ActivityMappings");

        }


        /// <summary>
        /// Sets the five template properties from the stored export template, or else from the
        /// local config dictionary, or else from the defaults.
        /// </summary>
        private async void LoadTemplates()
        {
            var settings = await appSettingsQuery.GetFMSSettings();
            // Inside the stored template, each null field falls back to its own default rather
            // than blanking the property.
            if (settings.SuccessWithValue && settings.Result.MyobExportTemplate != null)
            {
                var t = settings.Result.MyobExportTemplate;


                PickingDescriptionTemplate = t.PickingDescriptionTemplate ?? defaultPickingTemplate;
                PackingDescriptionTemplate = t.PackingDescriptionTemplate ?? defaultPackingTemplate;
                PieceworkDescriptionTemplate = t.PieceworkDescriptionTemplate ?? defaultPieceworkTemplate;
                HourlyDescriptionTemplate = t.HourlyDescriptionTemplate ?? defaultHourlyTemplate;
                EmployeeDetailsTemplate = t.EmployeeDetailsTemplate ?? defaultEmployeeDetailsTemplate;

            }
            else
            {

                // The local fallback is a serialized dictionary keyed by template property name; a
                // blank value restores all defaults and stops here.
                var values = localUserConfig.Get(templatesKey);
                if (string.IsNullOrWhiteSpace(values))
                {
                    PickingDescriptionTemplate = defaultPickingTemplate;
                    PackingDescriptionTemplate = defaultPackingTemplate;
                    PieceworkDescriptionTemplate = defaultPieceworkTemplate;
                    HourlyDescriptionTemplate = defaultHourlyTemplate;
                    EmployeeDetailsTemplate = defaultEmployeeDetailsTemplate; 
                    return;
                }

                    var valueDictionary =  serializer.Deserialize<Dictionary<string, string>>(values);


                // A key missing from the dictionary gives that template its default, so partial
                // dictionaries are accepted.
                PickingDescriptionTemplate = valueDictionary.TryGetValue("PickingDescriptionTemplate", out var pickingValue) ? pickingValue : defaultPickingTemplate;
                PackingDescriptionTemplate = valueDictionary.TryGetValue("PackingDescriptionTemplate", out var packingValue) ? packingValue : defaultPackingTemplate;
                HourlyDescriptionTemplate = valueDictionary.TryGetValue("HourlyDescriptionTemplate", out var hourlyValue) ? hourlyValue : defaultHourlyTemplate;
                PieceworkDescriptionTemplate = valueDictionary.TryGetValue("PieceworkDescriptionTemplate", out var pieceworkValue) ? pieceworkValue : defaultPieceworkTemplate;
                EmployeeDetailsTemplate = valueDictionary.TryGetValue("EmployeeDetailsTemplate", out var employeeValue) ? employeeValue : defaultEmployeeDetailsTemplate;

            }
        }

        /// <summary>
        /// Loads all lookup data concurrently, then builds mappings and templates from it and
        /// defaults the period on first entry.
        /// </summary>
        public override async void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            // All seven queries are started before any is awaited so they run side by side;
            // Task.WhenAll then waits for every one.
            Task<IEnumerable<Location>> locsTask = locationQuery.GetAllAsync();
            Task<IEnumerable<Division>> divTask = divisionQuery.GetAllAsync();
            Task<IEnumerable<TimesheetActivity>> actTask = workQuery.GetActivitiesAsync();
            Task<IEnumerable<TrayDefinition>> defTask = tdefQuery.GetAllAsync();
            Task<IEnumerable<Cultivar>> cultivarsTask = cultivarQuery.GetAllAsync();
            Task<IEnumerable<PunnetType>> punnetTypesTask = punnetTypeQuery.GetAllAsync();
            Task<IEnumerable<Contractor>> conTask = contractorQuery.GetAllAsync();


            await Task.WhenAll(locsTask, divTask, actTask, defTask, cultivarsTask, punnetTypesTask, conTask);

            locations = await locsTask;
            divisions = await divTask;
            // Clock-off is excluded here, so it gets no mapping row and Normalise cannot match it;
            // the sort fixes the order of the activity mapping rows.
            activities = (await actTask).Where(a => !a.IsClockOff).OrderBy(a => a.DivisionCode).ThenBy(a => a.Description).ToArray();
            // First throws InvalidOperationException when no activity is flagged as clock-off.
            clockOffActivity = (await actTask).First(a => a.IsClockOff);
            // SystemCode must be exactly "PICKING" or "PACKING" for an activity to count;
            // Normalise uses the same strings to choose templates.
            pickingActivities = activities.Where(a => a.SystemCode == "PICKING").ToArray();
            packingActivities = activities.Where(a => a.SystemCode == "PACKING").ToArray();
            definitions = await defTask;
            cultivars = await cultivarsTask;
            punnetTypes = await punnetTypesTask;
            var cons = await conTask;
            Contractors.Clear();
            foreach (var c in cons)
            {
                Contractors.Add(c);
            }

            // Preselects the first internal contractor, else the first contractor, else null when
            // the list is empty, which RunQuery rejects.
            CurrentContractor = Contractors.FirstOrDefault(a => a.IsInternal) ?? Contractors.FirstOrDefault(); 

            // Called after the lookup fields are set because LoadMappings enumerates them; neither
            // call is awaited, so both finish in the background.
            LoadMappings();
            LoadTemplates();



            // Later navigations keep whatever period the user chose; the default is also skipped
            // while the period view model reports it is working.
            if(!hasBegun)
            {
                hasBegun = true;

                if (!periodVM.IsWorking) 
                periodVM.SetPeriod(DateTime.Today, DateTime.Today);
            }
        }

        const string stupidreportName = "MyCoolMyobExport.csv";
        const string stupidreportFolder = @"C:\Users\someuser\Desktop\";

        /// <summary>
        /// These are constant interpolations of the token constants, so the picking default is
        /// "[Job] Picking $[Rate]"; with job "J1" and rate 12.5 FillTemplate gives "J1 Picking
        /// $12.50" in a culture that uses a dot as decimal separator.
        /// </summary>
        const string defaultPickingTemplate = $"{JOB} Picking ${RATE}";
        const string defaultPackingTemplate = $"{JOB} Packing {UNIT}";
        const string defaultPieceworkTemplate = $"{JOB} {DESCRIPTION}";
        const string defaultHourlyTemplate = $"{DESCRIPTION}";
        const string defaultEmployeeDetailsTemplate = "[Id]";


        /// <summary>
        /// The only condition is that no run is in progress.
        /// </summary>
        private bool CanRunQuery() => !IsLoading;
        /// <summary>
        /// Exports pay items for the selected period and employer to a CSV in the output folder and
        /// opens it; progress and errors are reported through Message.
        /// </summary>
        private async void RunQuery()
        {
            // Setting IsLoading first disables the command, and each exit path below sets it back
            // to false.
            IsLoading = true;
            var dateRange = periodVM.DateRange;

            if (CurrentContractor == null)
            {
                Message = "Select an employer";
                IsLoading = false;
                return;
            }



            // The export covers one employer at a time, the contractor chosen in
            // CurrentContractor.
            int employerId = currentContractor.Id;

            // Id arrays are built once here and used by the filter predicate for each pay item.
            int[] packingIds = packingActivities.Select(a => a.Id).ToArray();
            int[] pickingIds = pickingActivities.Select(a => a.Id).ToArray();

            var reportFolder = appSettings.OutputFolder;
            Message = "Please wait....";

            try
            {




                // Pay items come back for the whole date range and employer; domain filtering
                // happens locally below.
                var payitems = await payItemLiveQuery.GetPayItemsAsync(dateRange.StartDate, dateRange.EndDate, employerId);
                // Type 1 items are hourly; types 2 and 3 are split by activity. A null ActivityId
                // becomes -1, which matches no picking or packing id, so such items land under
                // Piecework; Totals keeps every item, including other types.
                var items = payitems.Where<PayItem>(a => CurrentReportDomain switch
                {
                    ReportDomain.Totals => true,
                    ReportDomain.Hourly => a.PayItemTypeId == 1,
                    ReportDomain.Picking => (a.PayItemTypeId is 2 or 3) && pickingIds.Contains(a.ActivityId ?? -1),
                    ReportDomain.Packing => (a.PayItemTypeId is 2 or 3) && packingIds.Contains(a.ActivityId ?? -1),
                    ReportDomain.Piecework => (a.PayItemTypeId is 2 or 3) && !packingIds.Contains(a.ActivityId ?? -1) && !pickingIds.Contains(a.ActivityId ?? -1),
                    _ => false
                });

                // This lowercase name goes into the file name so exports for different domains
                // over the same range do not collide.
                string name = CurrentReportDomain switch
                {
                    ReportDomain.Totals => "totals",
                    ReportDomain.Hourly => "hourly",
                    ReportDomain.Picking => "picking",
                    ReportDomain.Packing => "packing",
                    ReportDomain.Piecework => "piecework",
                    _ => "unknown"
                };




                // Two passes: Normalise merges identical pay items and renders each payroll
                // category text, then GroupAndSortItems merges rows that render to the same
                // category.
                var myobitems = Normalise(items).ToArray(); 
                var grouped = GroupAndSortItems(myobitems);


                // Start and end dates are formatted yyyyMMdd, so the same domain and range always
                // produce the same file name.
                string filename = $"FMS-MYOB import {name} {dateRange.StartDate:yyyyMMdd}-{dateRange.EndDate:yyyyMMdd}.csv";
                var file = await ReportWork.MyobExportCSV(grouped, filename, reportFolder);
                // UseShellExecute hands the file path to the shell, which opens the CSV with the
                // application registered for that file type.
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = file,
                    UseShellExecute = true  
                };
                System.Diagnostics.Process.Start(psi);

                Message = "Ok";
                IsLoading = false;
            }
            catch (Exception ex)
            {

                // Any failure in fetching, building, writing or opening ends here, clearing the
                // busy flag and showing the exception text.
                IsLoading = false;
                Message = "Error: " + ex.Message;
            }
        }

        /// <summary>
        /// Rows with the same date, employee, payroll category and job become one row with summed
        /// units, e.g. 3 and 4.5 units give 7.5; output is ordered by date, then employee.
        /// </summary>
        private IEnumerable<MyobReportItem> GroupAndSortItems(IEnumerable<MyobReportItem> items)
        {
            return items
     .GroupBy(a => new { a.Date, a.EmployeeId, a.PayrollCategory, a.Job })
     .Select(a => new MyobReportItem(a.Key.Date, a.Key.EmployeeId, a.Key.PayrollCategory, a.Sum(b => b.Units), a.Key.Job))
     .OrderBy(a => a.Date)
     .ThenBy(a => a.EmployeeId)
     .ToArray(); 
        }

        



        /// <summary>
        /// Maps pay items to report rows, choosing a template per pay item type and activity and
        /// filling it with mapped names; it reads the activity, division and location lookups and
        /// the mapping collections.
        /// </summary>
        public IEnumerable<MyobReportItem> Normalise(IEnumerable<PayItem> payitems)
        {
            // Rate, unit name and unit measure are part of the key, so the same work at two rates
            // stays as two rows and can render two different categories through [Rate].
            var groupedPayItems = payitems.GroupBy(a => new
            {
                a.WorkDate, a.PayItemTypeId, a.ActivityId, a.EmployeeId, a.LocationId, a.UnitName, a.UnitMeasure, a.Rate
            })
            .Select(a => new
            {
                a.Key.WorkDate, a.Key.PayItemTypeId, a.Key.ActivityId, a.Key.EmployeeId, a.Key.LocationId, a.Key.UnitName, a.Key.UnitMeasure, a.Key.Rate, Quantity = a.Sum(b => b.Quantity)
            }).ToArray(); 


            var mappedPayItems = new List<MyobReportItem>(groupedPayItems.Length);

            foreach (var payitem in groupedPayItems)
            {
                // First the activity
                var act = activities.FirstOrDefault(a => a.Id == payitem.ActivityId);
                // The division is found through the activity's code; with no matching activity the
                // comparison is against null.
                var div = divisions.FirstOrDefault(a => a.DivisionCode == act?.DivisionCode);
                var loc = locations.FirstOrDefault(a => a.Id == payitem.LocationId);

                // The job code comes only from the activity's mapping row; an unmapped or
                // unmatched activity gets an empty job.
                var job = this.ActivityMappings.FirstOrDefault(a => a.ActivityId == act?.Id)?.JobMapping.Mapping ?? string.Empty; 
                
                // Type 2 uses the piecework template when its activity is not found in
                // activities, which excludes the clock-off activity. Type 1 and every other type,
                // including 3, use the hourly template.
                var template = payitem.PayItemTypeId switch
                {
                    1 => HourlyDescriptionTemplate,
                    2=> act?.SystemCode switch
                    {
                        "PICKING" => PickingDescriptionTemplate,
                        "PACKING" => PackingDescriptionTemplate,
                        _ => PieceworkDescriptionTemplate
                    },
                    _ => HourlyDescriptionTemplate
                };



                // FillTemplate looks the mapping rows up again by activity, division code and
                // location id for the overrides.
                string payrollCategory = FillTemplate(template, act, div, loc, payitem.UnitName, payitem.UnitMeasure, payitem.Rate);

                // The Value access throws InvalidOperationException for a group whose WorkDate is
                // null; a null Quantity total becomes zero units.
                mappedPayItems.Add(new MyobReportItem(payitem.WorkDate!.Value, payitem.EmployeeId, payrollCategory, (double)(payitem.Quantity ?? 0), job)); ;
            }

            return mappedPayItems; 
        }



        /// <summary>
        /// Fills a template by plain token replacement, preferring user mappings over lookup names
        /// and then fixed "Unknown" texts.
        /// </summary>
        private string FillTemplate(string template, TimesheetActivity activity, Division division, Location location, string unitName, string unitMeasure, decimal? rate)
        {
            StringBuilder stringBuilder = new StringBuilder(template, 128);
            // A mapping row with a null mapping falls through the ?? chain to the activity's own
            // description, so clearing a mapping restores the raw name.
            string description = ActivityMappings.FirstOrDefault(a => a.ActivityId == activity?.Id)?.DescriptionMapping.Mapping ?? activity?.Description ?? "Unknown picking activity";
            // The division override is matched on the activity's DivisionCode, while the fallback
            // name uses the division object passed in.
            string div = DivisionMappings.FirstOrDefault(a => a.Key == activity?.DivisionCode)?.Mapping ?? division?.Name ?? "Unknown division";
            string loc = LocationMappings.FirstOrDefault(a => a.Key == location?.Id)?.Mapping ?? location?.LocationName ?? "Unknown picking location";
            string job = ActivityMappings.FirstOrDefault(a => a.ActivityId == activity?.Id)?.JobMapping.Mapping ?? string.Empty;

            // Tokens are replaced in this order, so replacement text that itself contains a later
            // token, such as [Job], is expanded too; a null value removes the token.
            stringBuilder.Replace(DESCRIPTION, description);
            stringBuilder.Replace(DIVISION, div);
            stringBuilder.Replace(LOCATION, loc);
            // Rate is formatted with two decimals and group separators for the current culture,
            // e.g. 1234.5 gives "1,234.50" where comma groups thousands.
            stringBuilder.Replace(RATE, rate?.ToString("N2") ?? "Unknown rate");
            stringBuilder.Replace(UNIT, unitName);
            stringBuilder.Replace(PAYTYPE, unitMeasure);
            stringBuilder.Replace(JOB, job);

            return stringBuilder.ToString();
        }


        /// <summary>
        /// Placeholders recognised by FillTemplate; matching is exact and case-sensitive, and other
        /// bracketed text is left as typed.
        /// </summary>
        private const string DESCRIPTION = "[Description]";
        private const string UNIT = "[Unit]";
        private const string RATE = "[Rate]";
        private const string PAYTYPE = "[PayType]";
        private const string LOCATION = "[Location]";
        private const string DIVISION = "[Division]";
        private const string JOB = "[Job]"; 



    }
}
