/*
 * Builds the whole object graph of the farm management desktop client and hands back the shell's
 * main view model. Compose first runs CreateDependencies, which pairs local queries with sync
 * slaves through data factories, makes the web queries, and puts the slaves under one sync master.
 * It then builds the screens and their page view models from those fields, and only after that
 * creates the event store and event syncer. The pallet factory is given GetEventSyncer rather than
 * the syncer itself, so it can reach a syncer that does not exist yet. Dispose stops the event
 * syncer and then the sync master, so it needs Compose to have run.
 */
using Microsoft.EntityFrameworkCore;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.App;
using Yummy.Central;
using GalviVan.DataStore;
using GalviVan.EventStore;
using GalviVan.Lists;
using GalviVan.Packing;
using GalviVan.Work;
using GalviVan.Sales;
using Yummy.Logging;
using Yummy.Types;
using GalviVan.Picking;
using GalviVan.Central;
using GalviVan.App;
using Yummy.Sync;
using GalviVan.Sync;
using ZensaRix.Printing;
using GalviVan.Employees;
using GalviVan;
using GalviVan.Payroll;
using ZensaRix.People;
using GalviVan.Performance;
using ZensaRix.Performance;
using ZensaRix.Work;
using GalviVan.Agronomy;
using ZensaRix.Agronomy;
using Yummy.WpfShell;
using GalviVan.UI;
using ZensaRix.Setup;
using ZensaRix.Financial;
using ZensaRix.Home;
using GalviVan.Finance;
using ZensaRix.Barcodes;

namespace ZensaRix.App
{
    /// <summary>
    /// Wires up the entire FMS application: builds the sync slaves,
    /// the queries, the event syncer, all screens and all the view models within them.
    /// </summary>
    public class FarmAppService : IDisposable
    {

       
        /// <summary>
        /// Constructor arguments are only stored here; no query, syncer or screen exists until
        /// Compose runs CreateDependencies.
        /// </summary>
        private ILoggerFacade logger;
        private string localAppFolder;
        private IAppConfig localUserConfig;
        /// <summary>
        /// Taken from the pallet factory once its Create has run. It is read later, when the shed
        /// screen's lazy view model is built.
        /// </summary>
        private IClientCentralPalletNumberStore centralNumberStore;
        /// <summary>
        /// Used in ComposeShedScreen, where "shed.pallets" in this array, together with the user's
        /// "shed" permission, makes this PC the pallet master.
        /// </summary>
        private string[] pcPermissions;
        /// <summary>
        /// Passed through to the payslip browsing page, and used nowhere else in this class.
        /// </summary>
        private IOrganisationQuery orgQuery;

        /// <summary>
        /// Nothing here touches the database or the network. Callers still have to call
        /// EnsureFarmDBCreatedAsync and then Compose before they use the service.
        /// </summary>
        public FarmAppService(OrgUser ou,
                              ConnectionManager connectionManager,
                              string outputFolder,
                              GalviVan.YummyWebApiClient apiClient,
                              Organisation organisation,
                              IOrganisationQuery orgQuery,
                              YummyUser yu,
                              IEventAggregator eventAggregator,
                              Yummy.Types.IMessageStream messageStream,
                              FarmAppSettings farmApp,
                              IAppConfig localUserConfig,
                              ILoggerFacade logger,
                              string localAppFolder,
                              string localDBPath,
                              string[] pcPermissions)

        {
            this.ou = ou;
            this.connectionManager = connectionManager;
            this.outputFolder = outputFolder;
            this.apiClient = apiClient;
            this.orgQuery = orgQuery;
            this.organisation = organisation;
            this.yu = yu;
            this.eventAggregator = eventAggregator;
            this.messageStream = messageStream;
            this.farmApp = farmApp;
            this.localUserConfig = localUserConfig;
            this.logger = logger;
            this.localAppFolder = localAppFolder;
            // The local database path becomes dbPath, which every data factory and the database
            // context are built from.
            this.dbPath = localDBPath;
            this.pcPermissions = pcPermissions;
        }



        /// <summary>
        /// On entering the app, this must be called to attempt to create the app's db and also migrate whenever the app is updated.
        /// </summary>
        /// <returns></returns>
        public async Task EnsureFarmDBCreatedAsync()
        {

            // The context is only needed for this check and migration, and the using block
            // disposes it before the method returns.
            using (var db = new ClientDataStoreContext(dbPath))
            {
                // A fresh install has no database, so this branch is skipped and control falls
                // through to the plain MigrateAsync below.
                if (db.DatabaseExists())
                {
                    // This is true when IsCreatedWithMigrations reports false for a database that
                    // already exists. Such a database cannot be brought forward by migrations
                    // alone.
                    bool condition = !(await db.IsCreatedWithMigrations());

                    if (condition)
                    {
                        // The existing database is wiped before migrating, so any local data in it
                        // is lost. The early return then stops MigrateAsync from running a second
                        // time.
                        db.WipeTheDatabase();
                        await db.Database.MigrateAsync();
                        return;
                    }
                }

                // This covers both a missing database and one already built by migrations. EF
                // Core's MigrateAsync creates the database if needed and applies only the
                // migrations that are still pending.
                await db.Database.MigrateAsync();
            }
        }
        /// <summary>
        /// The fields below are filled either by CreateDependencies or during Compose. They stay
        /// null until Compose has run.
        /// </summary>
        private OrgUser ou;
        private ConnectionManager connectionManager;
        private string outputFolder;
        private string dbPath;
        private GalviVan.YummyWebApiClient apiClient;
        private Organisation organisation;
        private YummyUser yu;
        private IEventAggregator eventAggregator;
        private Yummy.Types.IMessageStream messageStream;
        private FarmAppSettings farmApp;
        /// <summary>
        /// The fields from here down to trayDefinitionLocalQuery are mostly the query halves of the
        /// factory pairs. The rest are web query objects built straight from apiClient.
        /// </summary>
        private Yummy.List.IFruitGradeQuery gradeQuery;
        private Yummy.List.IFruitSizeQuery sizeQuery;
        private Yummy.Work.IActivityQuery activityQuery;
        private Yummy.List.ICultivarQuery cultivarQuery;
        private Yummy.List.IDivisionQuery divisionQuery;
        private Yummy.List.IPunnetTypeQuery punnetQuery;
        private Yummy.Types.IBasicQuery<Yummy.Equipment.Vehicle, System.Guid> vehicleQuery;
        private Yummy.Packing.PunnetIssue.IPunnetIssueQuery punnetIssueQuery;
        private Yummy.Packing.ITrayPackingQuery trayPackingQuery;
        private Yummy.Employees.IEmployeeClient employeeQuery;
        private WorkLocalQuery timesheetQuery;
        private PalletLocalQuery palletQuery;
        private SaleLocalQuery saleQuery;
        private Yummy.List.ICustomerQuery customerQuery;
        private Yummy.Contractors.IContractorQuery contractorQuery;
        /// <summary>
        /// This is a FieldCacheQuery wrapped around its own FieldWebQuery. The agronomy,
        /// performance and financial screens use it.
        /// </summary>
        private Yummy.Agronomy.IFieldQuery fieldQuery;
        /// <summary>
        /// A second FieldWebQuery with no cache around it, used only by the fields setup page.
        /// </summary>
        private Yummy.Agronomy.IFieldQuery fieldWebQuery;
        /// <summary>
        /// The field factory's local query. Only the field and row barcode modules use it.
        /// </summary>
        private SimpleLocalQuery<Yummy.Agronomy.FieldSummary, int> fieldLocalQuery;
        private BlockLocalQuery blockQuery;
        private TrayDefinitionLocalQuery trayDefinitionLocalQuery;
        private Yummy.List.ILocationQuery locationQuery;
        private Yummy.List.IRunnerGrowerQuery runnerGrowerQuery;
        private Yummy.Performance.IPerformanceQuery performanceQuery;
        private Yummy.Agronomy.IProductionQuery productionQuery;
        private Yummy.Sales.ISalesReportingQuery salesReportingQuery;
        private Yummy.Picking.IPickingQuery pickingQuery;
        private GalviVan.Picking.DailyPickingWebQuery pickStatsQuery;
        private Yummy.Payroll.IPayrunQuery payrunQuery;
        private Yummy.Payroll.IPayslipQuery payslipQuery;
        private Yummy.Payroll.ISuperQuery superQuery;
        private Yummy.Central.IOrgConfigQuery orgConfigQuery;
        private BSBValidationQuery bsbQuery;
        private Yummy.Work.IWorkQuery workQuery;
        private Yummy.Picking.ICageQuery cageQuery;
        /// <summary>
        /// This one and payItemPayslipQuery share an interface but are different web queries. The
        /// live one goes to work reports, and the payslip one goes to payroll reporting.
        /// </summary>
        private Yummy.Payroll.IPayItemQuery payItemLiveQuery;
        private Yummy.Payroll.IPayItemQuery payItemPayslipQuery;
        private TagNumberWebQuery tagNumberQuery;
        private Yummy.Employees.IEmployeeReportQuery employeeReportQuery;
        private HourlySessionWebQuery hourlySessionQuery;
        private PackPunnetSessionWebQuery packPunnetSessionQuery;
        private PackTraySessionWebQuery packTraySessionQuery;
        private PickSessionWebQuery pickSessionQuery;
        private PieceSessionWebQuery pieceSessionQuery;
        /// <summary>
        /// Built from the activity query plus the five session web queries, so those have to exist
        /// before it is created.
        /// </summary>
        private Yummy.Performance.FullSessionQuery fullSessionQuery;
        private LightSessionWebQuery lightSessionQuery;
        /// <summary>
        /// A delegate bound to the punnet type sync slave's PullChanges. The packing price setup
        /// page is given it so it can trigger a pull itself.
        /// </summary>
        private Func<Task<ResultMessage>> punnetTypeSyncerHandle;
        /// <summary>
        /// Bound in the same way to the cultivar slave's PullChanges and handed to the cultivar
        /// setup page.
        /// </summary>
        private Func<Task<ResultMessage>> cultivarSyncerHandle;
        private Yummy.Payroll.IPayrollCostQuery payrollCostQuery;
        private SaleNoteLocalGenerator saleNoteGenerator;
        private CommandWebQuery commandWebQuery;
        private IAppSettingsQuery settingsQuery;
        /// <summary>
        /// Set only in Compose, after the screens exist. Dispose sets it back to null.
        /// GetEventSyncer hands this field out on demand.
        /// </summary>
        private IEventSyncer eventSyncer;
        /// <summary>
        /// Owns every sync slave made in CreateDependencies, and Dispose stops and disposes it.
        /// </summary>
        private ISyncMaster syncMaster;

        /// <summary>
        /// This is only a default. ComposeAppScreens replaces it from the organisation code before
        /// any Screen is built with it.
        /// </summary>
        private string commonIcon = "strawberryBrush";

        /// <summary>
        /// Has to run before any Compose...Screen method, because they all read the fields assigned
        /// here. Each factory's Create returns a tuple whose Item1 is the query and whose Item2 is
        /// the sync slave.
        /// </summary>
        private void CreateDependencies()
        {
            // These two spans (7 days and 5 minutes) go to each single-level list factory. How a
            // factory uses them is up to the factory.
            var slowTimespan = TimeSpan.FromDays(7);
            var defaultTimespan = TimeSpan.FromMinutes(5);
            
            var gradeFac = new FruitGradeDataFactory
                                   (dbPath,
                                    apiClient,
                                    logger,
                                    slowTimespan, defaultTimespan,
                                    "Grade");
            // Only Item1 and Item2 of the tuple are used. The query goes into gradeQuery further
            // down, and the slave goes into the sync master's list.
            var gAndR = gradeFac.Create();
            var gradeQry = gAndR.Item1;
            var gSyn = gAndR.Item2;

            var sizeFac = new FruitSizeDataFactory(dbPath,
                                    apiClient,
                                    logger,
                                    slowTimespan, defaultTimespan,
                                    "Size");
            var sAndR = sizeFac.Create();
            var sizeQry = sAndR.Item1;
            var sSyn = sAndR.Item2;

            var acFac = new ActivityDataFactory(dbPath,
                                    apiClient,
                                    logger,
                                    slowTimespan, defaultTimespan,
                                    "Activities");
            var hfAndR = acFac.Create();
            var actyQry = hfAndR.Item1;
            var hfSyn = hfAndR.Item2;

            var cultiFac = new CultivarDataFactory(dbPath,
                                    apiClient,
                                    logger,
                                    slowTimespan, defaultTimespan,
                                    "Cultivars");
            var cultiAndR = cultiFac.Create();
            var cultiQry = cultiAndR.Item1;
            var cultiSyn = cultiAndR.Item2;

            var divFac = new DivisionDataFactory(dbPath,
                                    apiClient,
                                    logger,
                                    slowTimespan, defaultTimespan,
                                    "Division");
            var divAndR = divFac.Create();
            var divQry = divAndR.Item1;
            var divSyn = divAndR.Item2;

            var punFac = new PunnetTypeDataFactory(dbPath,
                                    apiClient,
                                    logger,
                                    slowTimespan, defaultTimespan,
                                    "Punnet type");
            var punAndR = punFac.Create();
            var punQry = punAndR.Item1;
            var punSyn = punAndR.Item2;

            var venFac = new VehicleDataFactory(dbPath,
                                    apiClient,
                                    logger,
                                    slowTimespan, defaultTimespan,
                                    "Vehicle");
            // Only the vehicle query is kept. No vehicle slave joins the slave list, and the
            // vehicle factory is not registered on the message stream.
            var venAndR = venFac.Create();
            var venQry = venAndR.Item1;

            // The field factory also gets the organisation's season start month. The field web
            // queries and the shed blades use the same value.
            var fieldFac = new FieldDataFactory(dbPath,
                                    apiClient,
                                    logger,
                                    slowTimespan, defaultTimespan,
                                    organisation.SeasonStartMonth,
                                    "Fields");
            var fieldAndR = fieldFac.Create();
            var fieldQry = fieldAndR.Item1;
            var fieldSyn = fieldAndR.Item2;

            var trayFac = new TrayDefinitionDataFactory(dbPath,
                                       apiClient,
                                       logger,
                                       slowTimespan,
                                       defaultTimespan,
                                       "Tray definition");

            var trayAndR = trayFac.Create();

            var trayQry = trayAndR.Item1;
            var traySyn = trayAndR.Item2;

            // Level 2 factories

            var oneDay = TimeSpan.FromDays(1);

            // mediumTimespan has the same 5-minute value as defaultTimespan. The spans that follow
            // are 28 days, 12 hours, 7, 14, 31, 93, 730 and 7300 days, and each level-two factory
            // takes its own mix of them.
            var mediumTimespan = TimeSpan.FromMinutes(5);
            var everyMonth = TimeSpan.FromDays(28);
            var twiceDailyTimespan = TimeSpan.FromHours(12);
            var weeklyTimespan = TimeSpan.FromDays(7);
            var twoWeekTimespan = TimeSpan.FromDays(14);
            var quarterTimespan = TimeSpan.FromDays(31);
            var thirdOfYearTimespan = TimeSpan.FromDays(93);
            var immediateTimespan = TimeSpan.FromDays(730);
            var rarelyTimespan = TimeSpan.FromDays(7300);

            // Unlike the level-one factories, this one takes four spans: one day, five minutes, 28
            // days and 7 days.
            var slrFac = new PackedTrayDataFactory(dbPath,
                                        apiClient,
                                        logger,
                                        oneDay, mediumTimespan, everyMonth, weeklyTimespan,
                                        "Pack Trays");
            var slrAndR = slrFac.Create();
            var slrQry = slrAndR.Item1;
            var slrSyn = slrAndR.Item2;

            // Besides the spans, the employee factory is given the organisation code, the local
            // config and the photo blob storage connection from the connection manager.
            var emFac = new EmployeeDataFactory(dbPath,
                                        apiClient,
                                        logger,
                                        oneDay, mediumTimespan,
                                        organisation.Code,
                                        localUserConfig,
                                        connectionManager.Connections.AzurePhotoBlobStorage,
                                        "Employees");
            var emAndR = emFac.Create();
            var emQry = emAndR.Item1;
            var emSyn = emAndR.Item2;

            // The timesheet factory gets the same first three spans as the packed tray factory,
            // but 12 hours instead of 7 days as the fourth.
            var tsFac = new TimesheetDataFactory(dbPath,
                                        apiClient,
                                        logger,
                                        oneDay, mediumTimespan, everyMonth, twiceDailyTimespan,
                                        "Timesheets");
            var tsAndR = tsFac.Create();
            var tsQry = tsAndR.Item1;
            var tsSyn = tsAndR.Item2;

            // The pallet factory gets one day, five minutes, 730 days and 93 days, plus the
            // organisation code.
            var pFac = new PalletDataFactory(dbPath,
                                        apiClient,
                                        logger,
                                        oneDay, mediumTimespan, immediateTimespan, thirdOfYearTimespan,
                                        organisation.Code,
                                        "Pallets");
            // GetEventSyncer is passed as a method group, not invoked. eventSyncer is still null
            // at this point and only gets a value later in Compose, so the pallet code has to call
            // the delegate after Compose finishes to get a live syncer.
            var pAndR = pFac.Create(messageStream, farmApp, GetEventSyncer);

            var pQry = pAndR.Item1;
            var pSyn = pAndR.Item2;
            // Read from the factory after Create has run and kept for the shed view model.
            centralNumberStore = pFac.CentralNumberStore;
            // The sale factory uses 7300 days where the pallet factory uses 730 days. Both use 93
            // days as the last span.
            var cFac = new SaleDataFactory(dbPath,
                                        apiClient,
                                        logger,
                                        oneDay, mediumTimespan, rarelyTimespan, thirdOfYearTimespan,
                                        organisation.Code,
                                        "Sales");

            // Has to be assigned before the sale factory's Create, which takes it together with
            // the pallet query. That also means the sale factory is created after pallets.
            customerQuery = new CustomerWebQuery(apiClient);

            var csAndR = cFac.Create(pQry, customerQuery);
            var cQry = csAndR.Item1;
            var cSyn = csAndR.Item2;

            // The block factory is a level-one style factory with an extra 7300-day span.
            var blockFac = new BlockDataFactory(dbPath,
                                        apiClient,
                                        logger,
                                        slowTimespan, defaultTimespan, rarelyTimespan,
                                        "Blocks");
            var blockAndR = blockFac.Create();
            var blockQry = blockAndR.Item1;
            var blockSyn = blockAndR.Item2;

            // Exactly eight factories register on the message stream. The grade, size, division,
            // vehicle, tray definition and block factories do not.
            slrFac.RegisterEvents(messageStream);
            emFac.RegisterEvents(messageStream);
            fieldFac.RegisterEvents(messageStream);
            cultiFac.RegisterEvents(messageStream);
            punFac.RegisterEvents(messageStream);
            acFac.RegisterEvents(messageStream);
            pFac.RegisterEvents(messageStream);
            cFac.RegisterEvents(messageStream);

            // The local variables are copied into fields only now, once every factory has been
            // created.
            gradeQuery = gradeQry;
            sizeQuery = sizeQry;
            activityQuery = actyQry;
            cultivarQuery = cultiQry;
            divisionQuery = divQry;
            punnetQuery = punQry;
            vehicleQuery = venQry;
            fieldLocalQuery = fieldQry;

            trayDefinitionLocalQuery = trayQry;
            punnetIssueQuery = new GalviVan.Packing.PunnetIssue.PunnetIssueWebQuery(apiClient);
            trayPackingQuery = slrQry;
            employeeQuery = emQry;
            timesheetQuery = tsQry;
            palletQuery = pQry;
            saleQuery = cQry;
            // The double cast goes through object, so the check happens only at run time. It
            // throws InvalidCastException here if the block factory's query is not a
            // BlockLocalQuery.
            blockQuery = (BlockLocalQuery)(object)blockQry;

            // Created before the contractor query, which takes the settings query as a dependency.
            settingsQuery = new GalviVan.App.AppSettingsWebQuery(apiClient, messageStream, logger);
            contractorQuery = new ContractorWebQuery(apiClient, settingsQuery);
            // The cached field query and fieldWebQuery are built from separate FieldWebQuery
            // instances, so the cache never covers what the setup page loads.
            fieldQuery = new FieldCacheQuery(new FieldWebQuery(apiClient, organisation.SeasonStartMonth));
            fieldWebQuery = new FieldWebQuery(apiClient, organisation.SeasonStartMonth);
            locationQuery = new LocationWebQuery(apiClient);
            tagNumberQuery = new TagNumberWebQuery(apiClient);
            runnerGrowerQuery = new RunnerGrowersWebQuery(apiClient);
            performanceQuery = new PerformanceWebQuery(apiClient);
            productionQuery = new ProductionWebQuery(apiClient);
            salesReportingQuery = new SalesReportingWebQuery(apiClient);
            pickStatsQuery = new DailyPickingWebQuery(apiClient);
            pickingQuery = new PickingWebQuery(apiClient);
            payrunQuery = new PayrunWebQuery(apiClient);
            payslipQuery = new PayslipWebQuery(apiClient);
            superQuery = new SuperWebQuery(apiClient);
            orgConfigQuery = new OrgConfigWebQuery(apiClient);
            bsbQuery = new BSBValidationQuery();
            workQuery = new WorkWebQuery(apiClient);
            cageQuery = new CageWebQuery(apiClient, logger);
            payItemLiveQuery = new PayItemLiveWebQuery(apiClient);
            payItemPayslipQuery = new PayItemPayslipWebQuery(apiClient);
            payrollCostQuery = new PayrollCostWebQuery(apiClient);
            employeeReportQuery = new EmployeeReportWebQuery(apiClient);
            commandWebQuery = new CommandWebQuery(apiClient);
            hourlySessionQuery = new HourlySessionWebQuery(apiClient);
            packPunnetSessionQuery = new PackPunnetSessionWebQuery(apiClient);
            packTraySessionQuery = new PackTraySessionWebQuery(apiClient);
            pickSessionQuery = new PickSessionWebQuery(apiClient);
            pieceSessionQuery = new PieceSessionWebQuery(apiClient);
            // Combines the activity query with the hourly, pick, pack punnet, pack tray and piece
            // session queries. All five are assigned in the lines above.
            fullSessionQuery = new Yummy.Performance.FullSessionQuery(actyQry, new Yummy.Performance.ISessionQuery[] { hourlySessionQuery, pickSessionQuery, packPunnetSessionQuery, packTraySessionQuery, pieceSessionQuery });
            lightSessionQuery = new LightSessionWebQuery(apiClient);
            // The sale note generator works from the local user config and the logger only.
            saleNoteGenerator = new SaleNoteLocalGenerator(localUserConfig, logger);

            // Holds fourteen slaves, one from each factory except the vehicle factory. Any new
            // factory slave has to be added here to be synced.
            var slavelist = new List<ISyncSlave>
            {   divSyn,
                gSyn,
                sSyn,
                punSyn,
                hfSyn,
                cultiSyn,
                emSyn,
                tsSyn,
                slrSyn,
                fieldSyn,
                traySyn,
                pSyn,
                cSyn,
                blockSyn };

            // The sync master receives the connection manager along with the slave list.
            syncMaster = new SyncMasterFMS(slavelist, connectionManager);

            // Takes PullChanges as bound delegates, so the setup pages can start a pull on those
            // two slaves without access to the sync master.
            punnetTypeSyncerHandle = punSyn.PullChanges;
            cultivarSyncerHandle = cultiSyn.PullChanges;
        }

       


        /// <summary>
        /// Builds everything in a fixed order. Dependencies come first, then screens, then the
        /// update service, the event store and syncer, the message consumers and finally the shell
        /// view model.
        /// </summary>
        public Yummy.WpfShell.MainViewModel Compose()
        {

            // Every screen composer reads the fields set here. Calling them first would pass nulls
            // into the view models.
            CreateDependencies();

            // Screens are built before eventSyncer exists. Anything that needs it reaches it
            // through GetEventSyncer, which the pallet factory got in CreateDependencies.
            var appScreens = ComposeAppScreens();

            var updateService = new FMSUpdateService(farmApp, connectionManager.Connections, logger, null);
            // The update service's UpdateConnections is registered with the connection manager,
            // which can then call it when connections need refreshing.
            connectionManager.AddUpdateMethod(updateService.UpdateConnections);

            // The client event store lives in the local app folder, separate from the database at
            // dbPath.
            IClientEventStore cache = new SqliteEventStore(localAppFolder, logger);

            // The syncer pairs a web event client with the local SQLite store and the message
            // stream, and it also gets the current process id.
            eventSyncer = new EventSyncer(new EventWebClient(this.apiClient),
                                          cache, messageStream, logger,
                                          System.Diagnostics.Process.GetCurrentProcess().Id);

            // This is a separate CommandWebClient. The commandWebQuery field handed to payroll is
            // not reused here.
            var cmdWebQry = new CommandWebClient(apiClient);

            // Main stream consumers are registered only once the cache and event syncer exist,
            // because both are passed in.
            MessageConfig.RegisterMainStreamConsumers(messageStream, cache, eventSyncer, organisation, cmdWebQry, logger);

            var mvm = new Yummy.WpfShell.MainViewModel(syncMaster,
                                        eventSyncer,
                                        appScreens,
                                        updateService,
                                        messageStream,
                                        logger);

            // Only Major, Minor and Patch are used, so version 3.2.1 shows as "3.2.1".
            var versionString = $"{farmApp.CurrentVersion.Major}.{farmApp.CurrentVersion.Minor}.{farmApp.CurrentVersion.Patch}";
            // The lower-cased name is checked for a "farm" ending so the title does not repeat the
            // word. For example, "Hillside Farm" gives "Hillside Farm Management System 3.2.1",
            // while "Hillside" gives "Hillside Farm Management System 3.2.1".
            var manSys = organisation.Name.ToLower().EndsWith("farm") ? "Management System" : "Farm Management System";
            mvm.TitleBarMessage = $"{organisation.Name} {manSys} {versionString}";
            return mvm;
        }

        /// <summary>
        /// Returns the screens this user can see. The first group is filtered by each Screen's
        /// Permission, and the later group is gated inside its own composer or condition.
        /// </summary>
        private List<IScreen> ComposeAppScreens()
        {

            // Three listed organisation codes get the blueberry brush, and every other code gets
            // strawberry.
            var ic = organisation.Code switch
            {
                "velnezo" => "blueberryBrush",
                "zallatia" => "blueberryBrush",
                "evvalia" => "blueberryBrush",
                _ => "strawberryBrush"
            };

            // Assigned before any Screen is constructed, because each Screen receives commonIcon's
            // current value when it is built.
            commonIcon = ic;

            // all_scrs holds candidates for the permission loop, and scrs is the result list.
            var all_scrs = new List<IScreen>();
            var scrs = new List<IScreen>();

            // The screen's view model is wrapped in a Lazy, but the page view models inside a
            // composer are built right away, while Compose is running.
            all_scrs.Add(new Screen(1, "home", "Manage", "Home", commonIcon, "finance", ComposeHomeScreen()));
            all_scrs.Add(new Screen(12, "financial", "Manage", "Financial", commonIcon, "finance", ComposeFinancialScreen()));

            all_scrs.Add(new Screen(70, "agronomy", "Manage", "Agronomy", commonIcon, "agronomy", ComposeAgronomyScreen()));

            // Returns null without the "payroll" permission. If it does return a screen, that
            // screen still goes through the permission loop below.
            var payrollScr = ComposePayrollScreen(ou);
            if (payrollScr != null)
                all_scrs.Add(new Screen(40, "payroll", "Payroll", "Payroll", commonIcon, "payroll", payrollScr));
            all_scrs.Add(new Screen(30, "sales", "Sales", "Sales", commonIcon, "sales", ComposeSalesScreen()));
            all_scrs.Add(new Screen(90, "shed", "Sales", "Shed", commonIcon, "shed", ComposeShedScreen()));

            // project out the screens to which the user does not have access.
            foreach (var scr in all_scrs)
            {
                // Only the six screens in all_scrs go through this check. Screens added after the
                // loop are not checked again here.
                if (ou.HasPermission(scr.Permission))
                {
                    scrs.Add(scr);
                }
            }

            // A null result means the user has none of the work permissions, and the Work screen
            // is then left out.
            var workScr = ComposeWorkScreen(ou);
            if (workScr != null)
                scrs.Add(new Screen(20, "work", "Payroll", "Work", commonIcon, "work", workScr));

            var peopleScr = ComposePeopleScreen(ou);
            if (peopleScr != null)
                scrs.Add(new Screen(15, "people", "Payroll", "People", commonIcon, "people", peopleScr));

            var perfScr = ComposePerformanceScreen(ou);
            if (perfScr != null)
                scrs.Add(new Screen(80, "performance", "Payroll", "Performance", commonIcon, "agronomy", perfScr));

            // The quality screen shares the agronomy permission, as the performance screen does.
            var qualScr = ComposeQualityScreen(ou);
            // ComposeQualityScreen always returns a Lazy, so the null test never removes it. The
            // agronomy permission is the only gate.
            if (qualScr != null && ou.HasPermission("agronomy"))
                scrs.Add(new Screen(75, "quality", "Manage", "Quality", commonIcon, "agronomy", qualScr));

            // Null when the user has neither "setup.customers" nor "setup.farm".
            var setupScr = ComposeSetupScreen();
            if (setupScr != null)
                scrs.Add(new Screen(400, "setup", "Settings", "Setup", commonIcon, "setup", setupScr));

            // The barcode composer always adds eleven modules, so it never returns null. This
            // screen is added without any permission check here.
            var barcodeScr = ComposeBarcodeScreen(ou);
            if (barcodeScr != null)
                scrs.Add(new Screen(350, "barcodes", "Settings", "Barcodes", commonIcon, "setup", barcodeScr));

            // Returned in insertion order: the filtered screens first, then Work, People,
            // Performance, Quality, Setup and Barcodes.
            return scrs;
        }


        /// <summary>
        /// Expects Compose to have run, since eventSyncer and syncMaster are both null before that.
        /// </summary>
        public void Dispose()
        {
            // The event syncer is stopped first. Once the field is cleared, GetEventSyncer returns
            // null to any later caller.
            eventSyncer.Stop();
            eventSyncer = null;
            // Ends the KeepSyncersUpdated loop started by the shell, before the slaves go.
            syncMaster.StopSyncer();
            ((IDisposable)syncMaster).Dispose();       // Dispose the sync services 
        }

        /// <summary>
        /// The home view model is built on first access from farmApp and the local config alone.
        /// </summary>
        private Lazy<INavigationAware> ComposeHomeScreen()
        {
            return new Lazy<INavigationAware>(() => new Home.HomeViewModel(farmApp, localUserConfig));
        }

        private Lazy<INavigationAware> ComposeReportScreen()
        {
            return null;
        }


        /// <summary>
        /// The user is passed in explicitly, although it is the same as the ou field in every call
        /// shown.
        /// </summary>
        private Lazy<INavigationAware> ComposePayrollScreen(OrgUser ou)
        {

            // Without "payroll", none of the payroll page view models are constructed.
            if (!ou.HasPermission("payroll"))
                return null;

            // Pages

            var payProc = new ZensaRix.Payroll.PayrollOverViewModel(farmApp, messageStream, payrunQuery, contractorQuery, commandWebQuery,
                                                                        fullSessionQuery, locationQuery);
            var payslips = new ZensaRix.Payroll.BrowsePayslipsViewModel(farmApp, messageStream, contractorQuery, employeeQuery, payslipQuery, orgConfigQuery, logger, workQuery, locationQuery, orgQuery, divisionQuery);
            // Payment summary and single touch each get their own PaygWebQuery instance.
            var payreports = new ZensaRix.Payroll.PaymentSummaryViewModel(new PaygWebQuery(apiClient),
                                                contractorQuery,
                                                messageStream,
                                                logger,
                                                farmApp);
            // The wage cost page builds a new PayrollCostWebQuery instead of using the
            // payrollCostQuery field.
            var wagecost = new ZensaRix.Financial.PayrollCostViewModel(new PayrollCostWebQuery(apiClient),
                                                contractorQuery,
                                                locationQuery,
                                                organisation);

            var single = new ZensaRix.Payroll.SingleTouchViewModel(farmApp, messageStream, contractorQuery, employeeQuery, 
                                                    payrunQuery, payslipQuery, logger, orgConfigQuery, 
                                                    new PaygWebQuery(apiClient));
                
            var super = new ZensaRix.Payroll.SuperPageViewModel(farmApp, superQuery, contractorQuery, logger);
            var payrollReporting = new ZensaRix.Payroll.PayrollReportingViewModel(payslipQuery,
                                            payItemPayslipQuery, activityQuery, contractorQuery, locationQuery, employeeQuery,
                                            messageStream,
                                            farmApp, divisionQuery, orgConfigQuery);
            var stats = new ZensaRix.Payroll.PayrollStatsViewModel(payslipQuery, activityQuery, 
                                                contractorQuery,
                                                locationQuery,
                                                employeeQuery,
                                                messageStream,
                                                farmApp, divisionQuery,
                                                orgConfigQuery);

            // Pages are added in a fixed order that follows the variables above, with no per-page
            // permission check.
            var pages = new List<INavigationAware>();
            pages.Add(payProc);
            pages.Add(payslips);
            pages.Add(payreports);
            pages.Add(wagecost);
            pages.Add(single);
            pages.Add(super);
            pages.Add(payrollReporting);
            pages.Add(stats);

            if (pages.Count <= 0)
                return null;
           
            // The eight eager pages are captured by the lambda and handed over when the payroll
            // view model is first needed.
            return new Lazy<INavigationAware>(() => new ZensaRix.Payroll.PayrollViewModel(pages));
        }


        /// <summary>
        /// All six page view models are constructed before any check, so their constructors run
        /// even for pages the user will not see.
        /// </summary>
        private Lazy<INavigationAware> ComposeWorkScreen(OrgUser ou)
        {

            // Pages
            var timesheets =
               new ZensaRix.Work.Timesheet.TimesheetViewModel(messageStream,
                                    workQuery,
                                    employeeQuery, contractorQuery,
                                    farmApp, localUserConfig, locationQuery);

            var workedit = new ZensaRix.Work.CustomPieceworkBatchEditVM(workQuery, employeeQuery, locationQuery, messageStream,
                        farmApp, orgConfigQuery);

            var punissue = new ZensaRix.Work.PunnetIssue.PackingPunnetIssueViewModel(punnetIssueQuery,
                                    employeeQuery,
                                    punnetQuery,
                                    messageStream, farmApp, contractorQuery, locationQuery);

            var nowPacking = new ZensaRix.Work.Hosts.HostedSessionsViewModel(messageStream, 
                                                                                lightSessionQuery,
                                                                                employeeQuery, farmApp, workQuery, locationQuery);

            var workreport = new ZensaRix.Work.WorkReports.WorkReportsViewModel(messageStream, payItemLiveQuery,
                                                workQuery,
                                                divisionQuery, employeeQuery,
                                                contractorQuery, farmApp, localUserConfig, locationQuery,
                                                pickingQuery, trayDefinitionLocalQuery,
                                                performanceQuery, trayPackingQuery, punnetIssueQuery,
                                                punnetQuery, cultivarQuery);

            var quicksheet = new ZensaRix.Work.WorkReports.WorkReporterViewModel(new Yummy.Work.IWorkSource[] { 
                                                new PickPayWorkSource(apiClient), 
                                                new HourlyWorkSource(apiClient),
                                                new PieceWorkSource(apiClient) 
                                         }, 
                                         messageStream,
                                         farmApp, divisionQuery, locationQuery,
                                         employeeQuery, activityQuery, contractorQuery);

            var pages = new List<INavigationAware>();

            // Each page has its own permission. "work.timeclock" for timesheets is checked
            // separately from plain "work", which gates the piecework batch edit.
            if (ou.HasPermission("work.timeclock"))
                pages.Add(timesheets);
            if (ou.HasPermission("work"))
                pages.Add(workedit);
            if (ou.HasPermission("work.punnetissue"))
                pages.Add(punissue);
            // Hosted sessions are gated by the SuperUser role rather than by a permission.
            if (ou.IsInRole("SuperUser"))
                pages.Add(nowPacking);
            // Both report pages share "work.reports", so they always appear together.
            if (ou.HasPermission("work.reports"))
                pages.Add(workreport);
            if (ou.HasPermission("work.reports"))
                pages.Add(quicksheet);
            // An empty list makes the Work screen disappear from ComposeAppScreens altogether.
            if (pages.Count <= 0)
                return null;
            
            return new Lazy<INavigationAware>(() => new ZensaRix.Work.WorkViewModel(pages));
        }

        private Lazy<INavigationAware> ComposeAgronomyScreen()
        {
            // The agronomy view model uses the cached fieldQuery and the organisation's season
            // start month, and it is built only on first access.
            return new Lazy<INavigationAware>(() =>
                                new ZensaRix.Agronomy.AgronomyOverViewModel(fieldQuery,
                           locationQuery, productionQuery, 
                           organisation.SeasonStartMonth,
                           localUserConfig,
                           farmApp,
                           cultivarQuery,
                           divisionQuery));
        }

        private Lazy<INavigationAware> ComposeWeatherScreen()
        {
            return null;
        }

        private Lazy<INavigationAware> ComposePerformanceScreen(OrgUser ou)
        {

            // One pick record query is shared by the pick page and the pickabilly page.
            var pickRecordQ = new PickRecordWebQuery(apiClient, logger);

            var stats = new ZensaRix.Performance.FarmStatsViewModel(pickStatsQuery, contractorQuery, workQuery,
                            farmApp, messageStream, localUserConfig);

            var pickReports = new ZensaRix.Performance.PickingUnitsViewModel(messageStream, performanceQuery,
                                        pickStatsQuery, pickingQuery, fieldQuery, cultivarQuery,
                                        employeeQuery,
                                        contractorQuery, orgConfigQuery, farmApp, localUserConfig, locationQuery,
                                        divisionQuery, trayDefinitionLocalQuery);

            var warnings = new ZensaRix.Performance.PerfWarningViewModel(performanceQuery, employeeQuery,
                                                contractorQuery,
                                                farmApp,
                                                messageStream);
            var packerWarnings = new ZensaRix.Performance.PerfPackTrayViewModel(performanceQuery, trayPackingQuery,
                                                punnetQuery, farmApp);

            // The pick page and the pickabilly page take the same arguments, except that the pick
            // page also gets the runner grower query. Both use "Picking" as the title.
            var pickPage =  PerfPageViewModel.CreatePickPage("Picking",
                                                             messageStream, farmApp, settingsQuery,
                                                             orgConfigQuery, pickSessionQuery, activityQuery,
                                                             blockQuery, divisionQuery, locationQuery, cultivarQuery,
                                                             trayDefinitionLocalQuery, workQuery,
                                                             contractorQuery, pickRecordQ, punnetQuery, employeeQuery, 
                                                             runnerGrowerQuery);

            var pickabilityPage =  PerfPageViewModel.CreatePickabillyPage("Picking",
                                                                          messageStream, farmApp, settingsQuery,
                                                                          orgConfigQuery, pickSessionQuery, activityQuery,
                                                                          blockQuery, divisionQuery, locationQuery, cultivarQuery,
                                                                          trayDefinitionLocalQuery, workQuery,
                                                                          contractorQuery, pickRecordQ, punnetQuery, employeeQuery);

            var packPunnetPage =  PerfPageViewModel.CreatePackPunnetPage("Pack punnets",
                                                                        messageStream, farmApp, settingsQuery,
                                                                            orgConfigQuery, packPunnetSessionQuery,
                                                                            activityQuery, locationQuery,
                                                                            workQuery, contractorQuery, punnetIssueQuery, punnetQuery);

            var packTrayPage =  PerfPageViewModel.CreatePackTrayPage("Pack trays",
                                                                    messageStream, farmApp, settingsQuery,
                                                                        orgConfigQuery, packTraySessionQuery,
                                                                        activityQuery, locationQuery,
                                                                        workQuery, contractorQuery, trayPackingQuery, punnetQuery);

            var piecePage =  PerfPageViewModel.CreatePiecePage("Piece work",
                                                              messageStream, farmApp, settingsQuery,
                                                                orgConfigQuery, pieceSessionQuery,
                                                                activityQuery, locationQuery,
                                                                workQuery, contractorQuery);

            var perfPeriods = new ZensaRix.Performance.PerfPeriod.PerfPeriodViewModel("Perf Period",
                                                                         messageStream,
                                                                         farmApp,
                                                                         settingsQuery,
                                                                         fullSessionQuery,
                                                                         activityQuery,
                                                                         contractorQuery,
                                                                         lightSessionQuery);

            var track = new ZensaRix.Performance.Track.TrackViewModel(cageQuery, farmApp, messageStream, locationQuery, divisionQuery, trayDefinitionLocalQuery);

            var pages = new List<INavigationAware>();

            // At most one picking page is added. An explicit "perf.pickabilly" grant wins, and
            // "perf.pick" is checked only when that grant is absent.
            if (ou.HasPermissionExplicit("perf.pickabilly")) pages.Add(pickabilityPage);
            else if (ou.HasPermission("perf.pick")) pages.Add(pickPage); 
            if (ou.HasPermission("perf.pack")) pages.Add(packPunnetPage);
            if (ou.HasPermission("perf.pack")) pages.Add(packTrayPage);
            if (ou.HasPermission("perf")) pages.Add(piecePage); 
            // The older pick reports page needs an explicit "perf.pickold" grant, checked with
            // HasPermissionExplicit like pickabilly.
            if (ou.HasPermissionExplicit("perf.pickold")) pages.Add(pickReports);
            if (ou.HasPermission("perf.pack")) pages.Add(packerWarnings);
            if (ou.HasPermission("perf.warn")) pages.Add(warnings);
            if (ou.HasPermission("perf")) pages.Add(stats);
            if (ou.HasPermission("perf")) pages.Add(perfPeriods);
            if (ou.HasPermission("perf")) pages.Add(track);
            // An empty list drops the Performance screen. A non-empty one still needs
            // ComposeAppScreens to add it, and ComposeAppScreens does so without any further
            // check.
            if (pages.Count <= 0)
                return null;

            return new Lazy<INavigationAware>(() => new ZensaRix.Performance.PerformanceOverViewModel(pages));
        }

        private Lazy<INavigationAware> ComposeFinancialScreen()
        {
            // Both web queries are new instances just for the production weeks assembler.
            var payrollCosts = new PayrollCostWebQuery(apiClient);
            var wageBI = new LiveWageCostWebQuery(apiClient);

            var payrunQ = payrunQuery;
            var contractorQ = contractorQuery;
            var fieldQ = fieldQuery;
            var productionQ = productionQuery;
            var salesReporting = salesReportingQuery;

            var punnettypeQ = punnetQuery;
            var saleQ = saleQuery;

            var orgConfigQ = orgConfigQuery;

            // The assembler gets the queries plus a chain of static Yummy.Alg functions passed as
            // delegates. It is built right away and shared by the lazily created financial view
            // model.
            var pwAss = new Yummy.Financial.ProductionWeeksAssembler(payrollCosts, wageBI, payrunQ,
                contractorQ, fieldQ, productionQ, salesReporting, punnettypeQ, saleQ, orgConfigQ, logger,
                Yummy.Alg.Agronomy.FillMissingPlantsWithAverage, Yummy.Alg.Agronomy.FieldProductionDaysToWeeks,
                Yummy.Alg.Agronomy.FieldProductionWeeksToMatrix, Yummy.Alg.SalesReporting.UsedPunnetTypes,
                Yummy.Alg.SalesReporting.PunnetSaleDaysToWeeks, Yummy.Alg.SalesReporting.PunnetSaleWeeksToMatrix, Yummy.Alg.PayrollContractorFunctions.PayrollContractorWeeklyCostsToBusinessPayrollCosts,
                Yummy.Alg.FsPayrollCosts.ToExpenseCosts,
                Yummy.Alg.Finance.ExpandToStandardSet, Yummy.Alg.SalesReporting.BreakPackoutWeekly, Yummy.Alg.SalesReporting.CalculateWeeklyCharges, Yummy.Alg.SalesReporting.CalculateKgs);

            return new Lazy<INavigationAware>(() => 
            {
                // The first argument is a factory, so the financial view model can create a
                // FinancialWebQuery for each value b it supplies, rather than sharing one.
                return new ZensaRix.Financial.FinancialOverViewModel(b => new FinancialWebQuery(apiClient, b), pickStatsQuery, punnetQuery, salesReportingQuery,
                                                                    saleQuery, payrollCostQuery, localUserConfig, pwAss, farmApp, pickingQuery, contractorQuery, 
                                                                        divisionQuery, locationQuery, settingsQuery, orgConfigQuery);
            });
        }

        private Lazy<INavigationAware> ComposeShedScreen()
        {
            
            // Needs both the signed-in YummyUser's "shed" permission and "shed.pallets" among this
            // PC's permissions. The same flag goes to the config sheet and to the shed view model.
            var isPalletMaster = yu.HasPermission("shed") 
                        && pcPermissions.Contains("shed.pallets");

            // The pallet views read the season start month from farmApp.Org, while the sale blade
            // below uses organisation.SeasonStartMonth.
            var palletBlade = new ZensaRix.Shed.PalletSearchBladeModel(palletQuery, messageStream, farmApp.Org.SeasonStartMonth);
            var shedPallets = new ZensaRix.Shed.ShedPalletsViewModel(palletQuery, punnetQuery, cultivarQuery, gradeQuery, farmApp.Org.SeasonStartMonth);
            var palletInShed = new ZensaRix.Shed.PalletInShedViewModel(messageStream, punnetQuery, cultivarQuery, gradeQuery,
                                        farmApp);
            var palletBuild = new ZensaRix.Shed.PalletBuildViewModel(messageStream, punnetQuery,
                                         cultivarQuery, gradeQuery, sizeQuery, customerQuery, farmApp, palletQuery);
            var palletFix = new ZensaRix.Shed.PalletFixViewModel(messageStream, punnetQuery,
                                         cultivarQuery, gradeQuery, sizeQuery, customerQuery, farmApp, palletQuery);

            // The sale sheets all share saleQuery, which the sale factory built on top of the
            // pallet and customer queries.
            var saleSearchBlade = new ZensaRix.Shed.SaleSearchBladeModel(saleQuery, messageStream, organisation.SeasonStartMonth);
            var shedSalesSheet = new ZensaRix.Shed.ShedSalesViewModel(saleQuery, organisation);
            var saleOpenSheet = new ZensaRix.Shed.SaleOpenViewModel(customerQuery, farmApp, messageStream, saleQuery);

            var saleWorkSheet = new ZensaRix.Shed.SaleWorkViewModel(messageStream, punnetQuery, cultivarQuery, 
                                            customerQuery, contractorQuery, farmApp, saleNoteGenerator, localUserConfig, logger);

            var shedConfigSheet = new ZensaRix.Shed.ShedConfigViewModel(messageStream, palletQuery,
                                            farmApp, 10000, 50, isPalletMaster);

            // The lambda reads centralNumberStore only when the shed view model is first created.
            // By then CreateDependencies has set it.
            return new Lazy<INavigationAware>(() =>
            {
                return new ZensaRix.Shed.ShedViewModel(eventAggregator, messageStream,
                                            saleQuery, centralNumberStore,
                                            palletBlade, shedPallets,
                                            palletInShed, palletBuild, palletFix, farmApp,
                                            saleSearchBlade, shedSalesSheet, saleOpenSheet, saleWorkSheet,
                                            shedConfigSheet, isPalletMaster);
            });

        }


        private Lazy<INavigationAware> ComposeSalesScreen()
        {

            // Both sales sheets are built right away and passed into the lazily created
            // SalesViewModel.
            var summarySheet = new ZensaRix.Sales.SummarySheetViewModel(saleQuery, messageStream, punnetQuery, cultivarQuery, farmApp);

            var saleOfficeSheet = new ZensaRix.Sales.SaleOfficeViewModel(messageStream, punnetQuery, cultivarQuery, farmApp, settingsQuery);

            return new Lazy<INavigationAware>(() => 
                new ZensaRix.Sales.SalesViewModel(messageStream, saleQuery, farmApp,
                        summarySheet, saleOfficeSheet));
        }

        /// <summary>
        /// Returns whatever the field holds when the method is called. That is null before Compose
        /// creates the syncer and after Dispose.
        /// </summary>
        private IEventSyncer GetEventSyncer()
        {
            return eventSyncer;
        }

        /// <summary>
        /// Every page here uses the same "people" permission, so the screen has either all five
        /// pages or none.
        /// </summary>
        private Lazy<INavigationAware> ComposePeopleScreen(OrgUser ou)
        {

            var promotionsPage = new EmployeesViewModel(messageStream,
                                                        employeeQuery,
                                                        employeeReportQuery,
                                                        payslipQuery,
                                                        activityQuery,
                                                        contractorQuery,
                                                        bsbQuery,
                                                        tagNumberQuery,
                                                        farmApp,
                                                        logger, ou.IsInRole("SuperUser"));

            var expressPage = new ExpressViewModel(farmApp, messageStream, employeeQuery, contractorQuery);

            var contractorPage = new ContractorVM(messageStream, contractorQuery, bsbQuery, farmApp);

            // The dongas page gets its own web query, which nothing else in this class uses.
            var dongasQuery = new GalviVan.Employees.DongasWebQuery(apiClient);
            var dongasPage = new DongasPageViewModel(messageStream, employeeQuery, dongasQuery, logger, localUserConfig,
                                                    farmApp);

            var ttvm = new TagNumberSetupVM(farmApp, messageStream, tagNumberQuery, locationQuery, employeeQuery);

            // The list is typed as IPeoplePage, so any page added here has to implement that
            // interface.
            var pages = new List<IPeoplePage>();
            if (ou.HasPermission("people")) pages.Add(promotionsPage);
            if (ou.HasPermission("people")) pages.Add(expressPage);
            if (ou.HasPermission("people")) pages.Add(contractorPage);
            if (ou.HasPermission("people")) pages.Add(dongasPage);
            if (ou.HasPermission("people")) pages.Add(ttvm);
            if (pages.Count <= 0)
                return null;
            
            // Returns null when the user lacks "people", and ComposeAppScreens then leaves the
            // People screen out.
            return new Lazy<INavigationAware>(() => new ZensaRix.People.PeopleViewModel(pages));
        }

        private Lazy<INavigationAware> ComposeBarcodeScreen(OrgUser ou)
        {
            // One printer instance, named "PlainBarcodePrinter", is shared by the generator and by
            // every module that prints directly.
            var printer = new RegularPrinter("PlainBarcodePrinter", localUserConfig, logger);
            var generator = new PlainBarcodeGenerator(printer);
            var barcodeField = new PlainBarcodeVM(generator);
            var boxLabels = new BoxLabelVM(printer, punnetQuery, localUserConfig);
            // The casts check at run time that the employee factory's query is a SimpleLocalQuery.
            // If it is not, Compose fails here with InvalidCastException.
            var workerTagLabels = new WorkerTagVM(printer, (SimpleLocalQuery<Yummy.Employees.EmployeeSummary, int>)this.employeeQuery, localUserConfig);
            var punnetQRs = new PunnetQRVM(printer, (SimpleLocalQuery<Yummy.Employees.EmployeeSummary, int>)this.employeeQuery, punnetQuery, localUserConfig);
            var controlBarcodes = new ControlBarcodeVM(generator);
            var cultivarBarcodes = new CultivarBarcodeVM(generator, cultivarQuery);
            var fieldBarcodes = new FieldBarcodeVM(generator, fieldLocalQuery, cultivarQuery);
            var fieldRowBarcodes = new RowBarcodeVM(printer, fieldLocalQuery);
            var plantingBoxLabels = new PlantingBoxVM(printer, cultivarQuery, runnerGrowerQuery, farmApp);
            // The tray definition local query is cast the same way for both tray-based modules.
            var pickingTrayLabels = new PickingTrayBarcodeVM(printer, (SimpleLocalQuery<Yummy.Picking.TrayDefinition, int>)trayDefinitionLocalQuery, farmApp);
            var containerQuantities = new ContainerQuantityVM(printer, punnetQuery,
                                                                (SimpleLocalQuery<Yummy.Picking.TrayDefinition, int>)trayDefinitionLocalQuery);

            // All eleven modules are added with no permission checks, so the null return below is
            // never reached.
            var modules = new List<IBarcodeModule>();

            modules.Add(barcodeField);
            modules.Add(boxLabels);
            modules.Add(workerTagLabels);
            modules.Add(punnetQRs);
            modules.Add(controlBarcodes);
            modules.Add(cultivarBarcodes);
            modules.Add(fieldBarcodes);
            modules.Add(fieldRowBarcodes);
            modules.Add(plantingBoxLabels);
            modules.Add(pickingTrayLabels);
            modules.Add(containerQuantities);

            if (modules.Count <= 0)
                return null;

            return new Lazy<INavigationAware>(() => new BarcodeViewModel(modules));
        }


        private Lazy<INavigationAware> ComposeQualityScreen(OrgUser ou)
        {
            // A new quality query is made for each call. Its storage and API settings are copied
            // in once, here, and later changes to connections or config do not reach it. A missing
            // or non-absolute URI keeps QualityWebQuery's own default.
            var qualityQuery = new selvalia.QualityWebQuery();
            // The QA photo store is the organisation's, from its connection settings.
            if (connectionManager.Connections.AzureQABlobStorage is { Length: > 0 } qaStorage)
                qualityQuery.QaStorageConnection = qaStorage;
            // The quality API address can be set in the local config ("QualityApiUri").
            if (Uri.TryCreate(localUserConfig.Get("QualityApiUri"), UriKind.Absolute, out var qualityApi))
                qualityQuery.ApiUri = qualityApi;

            // The quality view model itself is created only on first access.
            return new Lazy<INavigationAware>(() => new ZensaRix.Quality.QualityViewModel(localUserConfig, farmApp, qualityQuery));
        }

        private Lazy<INavigationAware> ComposeConfigUserScreen()
        {
            return null;
        }

        /// <summary>
        /// Besides the two syncer handles, the setup pages receive the cached local queries and the
        /// uncached field web query.
        /// </summary>
        private Lazy<INavigationAware> ComposeSetupScreen()
        {
            var customersPage = new ZensaRix.Sales.CustomersViewModel(messageStream, customerQuery, saleQuery);
            var fieldsPage = new FieldsSetupViewModel(fieldWebQuery, runnerGrowerQuery, locationQuery, cultivarQuery,
                                                        farmApp, messageStream);
            // The activities page gets the SuperUser role flag, in the same way as the people
            // employees page.
            var activityPage = new ActivitiesSetupViewModel(workQuery, divisionQuery,
                                                        messageStream, ou.IsInRole("SuperUser"));
            var warningsPage = new WarningsSetupViewModel(performanceQuery, messageStream);
            // The cultivar and packing price pages get the PullChanges handles from
            // CreateDependencies. This lets them refresh their local lists from the server after
            // an edit.
            var cultiPage = new CultivarsSetupViewModel(cultivarQuery, divisionQuery, messageStream, cultivarSyncerHandle);
            var ppsPage = new PackingPriceSetupViewModel(punnetQuery, messageStream, punnetTypeSyncerHandle);
            var ptsPage = new PayTypeSetupVM(payslipQuery, messageStream);
            var ltsPage = new LocationSetupVM(locationQuery, messageStream);

            var pages = new List<ISetupPage>();
            // Customers need "setup.customers", while all the other pages share "setup.farm".
            if (ou.HasPermission("setup.customers")) pages.Add(customersPage);
            if (ou.HasPermission("setup.farm")) pages.Add(fieldsPage);
            if (ou.HasPermission("setup.farm")) pages.Add(activityPage);
            if (ou.HasPermission("setup.farm")) pages.Add(warningsPage);
            if (ou.HasPermission("setup.farm")) pages.Add(cultiPage);
            if (ou.HasPermission("setup.farm")) pages.Add(ppsPage);
            if (ou.HasPermission("setup.farm")) pages.Add(ptsPage);
            if (ou.HasPermission("setup.farm")) pages.Add(ltsPage);
            // An empty list drops the Setup screen, and the lazy SetupViewModel otherwise receives
            // the already-built pages.
            if (pages.Count <= 0)
                return null;

            return new Lazy<INavigationAware>(() => new ZensaRix.Setup.SetupViewModel(pages));
        }
    }
}
