/*
 * Builds the app in stages that each use objects made by earlier ones, so their order matters:
 * folders and a file trace log, config and run mode, a central client for the login dialog, then
 * the organisation's own clients, FarmAppService and the main view model. The fields are filled as
 * start-up goes on and read by OnExit to save window settings and dispose the service. Any
 * exception after the logger exists is logged, shown in a message box and ends the app.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using GalviVan;
using GalviVan.App;
using GalviVan.Central;
using Prism.Events;
using Yummy.App;
using Yummy.Logging;
using Yummy.Types;
using Yummy.WpfShell;
using ZensaRix.App;
using ZensaRix.Logging;

namespace FMS;

/// <summary>
/// The start: local config, sign-in, organisation, the organisation's services, FarmAppService's
/// composition, then the main window. The first command-line argument, when given, is the run
/// mode: a mode name (e.g. "Staging") or an API root such as http://127.0.0.1:5080/.
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// Config keys for the window's bounds (a Rect string) and state, written in OnExit and read
    /// before the window opens.
    /// </summary>
    private const string WindowRestoreBoundsKey = "WindowRestoreBounds";
    private const string WindowStateKey = "WindowState";
    private ILoggerFacade logger;
    private LocalConfig config;
    private FarmAppService farmAppService;
    private MainViewModel mainViewModel;

    /// <summary>
    /// Every stage after the logger sits in one try, so a failure anywhere logs, shows its message
    /// and shuts down.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // The login window closes before the main window opens.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;

        var localAppFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FMS");
        var outputFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "FMS");
        Directory.CreateDirectory(localAppFolder);
        Directory.CreateDirectory(outputFolder);
        // Trace output at every level goes to fms.log in the local app folder.
        var trace = new TraceSource("FMS", SourceLevels.All);
        trace.Listeners.Add(new TextWriterTraceListener(Path.Combine(localAppFolder, "fms.log")));
        logger = new TraceLogger(trace);

        try
        {
            // Local config.
            config = new LocalConfig(localAppFolder, LocalConfig.UserConfigFile, logger);
            await config.LoadAsync();
            // Set ahead of GetSavedOrHardConnections and the ConnectionManager made below.
            if (e.Args.Length > 0) ConnectionManager.RunMode = e.Args[0];
            var station = config.Get(LocalConfig.StationNameKey) ?? Environment.MachineName;
            // An empty organisation code when none has been saved yet.
            var lastOrg = config.Get(LocalConfig.OrgCodeKey) ?? "";

            // Sign-in against central; the token and central addresses do not depend on the organisation.
            var boot = ConnectionManager.GetSavedOrHardConnections(config, lastOrg, logger);
            var tokens = new UserTokenService(config, new Uri(boot.ApiToken), logger);
            var (savedUser, savedPassword) = tokens.GetSavedCredentials();
            // This first client carries the last organisation from config and the saved user, as
            // the chosen ones are known only after sign-in.
            var central = new YummyWebApiClient(new Uri(boot.ApiCentral), logger, new Mediator(lastOrg, savedUser, station, logger), tokens);
            var login = new LoginViewModel(tokens, new AccountWebRepository(central, logger), savedUser ?? "",
                                           config.GetBoolean(LocalConfig.RememberMeKey) ?? false, savedPassword);
            // LoginView sets DialogResult true only once an organisation is chosen; closing it any
            // other way shuts the app down.
            if (new LoginView { DataContext = login }.ShowDialog() != true)
            {
                Shutdown();
                return;
            }
            var orgUser = login.ChosenOrganisation;
            var yummyUser = login.AuthenticatedUser;
            config.Set(LocalConfig.RememberMeKey, login.RememberMe);

            // Organisation.
            var orgQuery = new OrganisationWebQuery(central);
            var org = await orgQuery.GetAsync(orgUser.OrganisationCode)
                      ?? throw new InvalidOperationException($"Organisation {orgUser.OrganisationCode} could not be read.");
            // The chosen organisation becomes the default for the next start and is saved at once.
            config.Set(LocalConfig.OrgCodeKey, org.Code);
            await config.Save();

            // The organisation's services.
            var stream = new Mediator(org.Code, yummyUser.Username, station, logger);
            var connections = new ConnectionManager(org.Code, config, logger, stream);
            var checkedConnections = await connections.EnsureValidConnections();
            // A failed connection check only logs a warning; start-up carries on.
            if (!checkedConnections.Success) logger.Warn(checkedConnections.Message);
            var farmApi = new YummyWebApiClient(new Uri(connections.Connections.ApiFarm), logger, stream, connections.TokenService);
            connections.AddUpdateMethod(farmApi.UpdateBaseAddress);
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            var farmApp = new FarmAppSettings(org, yummyUser, orgUser, station, outputFolder, new SemVersion(version.Major, version.Minor, version.Build),
                                              config, localAppFolder, logger, new AppSettingsWebQuery(farmApi, stream, logger));
            // This computer's own permissions (set on the shed configuration page).
            string[] pcPermissions = config.GetBoolean(LocalConfig.PalletMasterKey) == true ? ["shed.pallets"] : [];

            // Composition.
            farmAppService = new FarmAppService(orgUser, connections, outputFolder, farmApi, org, orgQuery, yummyUser, new EventAggregator(), stream,
                                                farmApp, config, logger, localAppFolder, Path.Combine(localAppFolder, org.Code + ".db"), pcPermissions);
            // The organisation's database, the code plus .db in the local folder, is ensured
            // before Compose runs.
            await farmAppService.EnsureFarmDBCreatedAsync();
            mainViewModel = farmAppService.Compose();
            mainViewModel.FriendlyName = orgUser.DisplayName ?? yummyUser.DisplayName;
            mainViewModel.UserRoles = string.Join(", ", orgUser.Roles ?? []);
            mainViewModel.VersionString = $"{farmApp.CurrentVersion.Major}.{farmApp.CurrentVersion.Minor}.{farmApp.CurrentVersion.Patch}";
            // Without saved bounds the window opens at 100,100 sized 900 by 600.
            var bounds = config.Get(WindowRestoreBoundsKey) is string saved ? Rect.Parse(saved) : new Rect(100, 100, 900, 600);
            // An absent or unreadable state leaves state at its default, Normal.
            Enum.TryParse(config.Get(WindowStateKey), out WindowState state);
            mainViewModel.SetDimensions((int)bounds.Width, (int)bounds.Height, (int)bounds.Left, (int)bounds.Top, state);

            // Window, then sync and event upload (SyncStatusViewModel.Start) and the first screen.
            MainWindow = new MainWindow { DataContext = mainViewModel };
            // Switched only now that the main window exists, so closing it ends the app.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
            // Initialise runs after Show, so the window is already up while it works.
            await mainViewModel.Initialise();
        }
        catch (Exception ex)
        {
            // logger was made before the try, so it is always set here.
            logger.Error(ex);
            MessageBox.Show(ex.Message, "FMS could not start", MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown();
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // mainViewModel is set only once Compose has run, so a failed or cancelled start saves no
        // window settings and disposes nothing.
        if (mainViewModel != null)
        {
            // Written with the invariant culture, so the saved text does not depend on the user's
            // culture.
            config.Set(WindowRestoreBoundsKey, new Rect(mainViewModel.WindowLeft, mainViewModel.WindowTop, mainViewModel.WindowWidth, mainViewModel.WindowHeight).ToString(CultureInfo.InvariantCulture));
            // A minimized window is remembered as Normal, so the next start does not open
            // minimized.
            config.Set(WindowStateKey, mainViewModel.WindowState == WindowState.Minimized ? WindowState.Normal : mainViewModel.WindowState);
            // Stops the event upload and the sync master (Dispose needs Compose to have run).
            farmAppService.Dispose();
        }
        // Saved off the UI thread: the config's awaits would otherwise wait for the dispatcher this call blocks.
        if (config != null) Task.Run(() => config.Save()).Wait();
        base.OnExit(e);
    }
}
