/*
 * Backs the main application window: its geometry, title texts, screens grouped into categories,
 * sync status, loading and no-internet overlays, and updater status. The DI constructor groups the
 * injected screens into ScreenCategory objects. It also subscribes to the UI message stream and to
 * sync status, so the no-internet overlay tracks the connection. Initialise must be called once.
 * It builds the commands, starts the updater, and shows the loading overlay while syncVM.Start is
 * awaited. It then displays the first screen of the first category, which hides the overlay.
 * Updater events arrive through handlers that set the updater properties and raise their
 * notifications as one batch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Windows;

using Prism.Commands;
using Prism.Mvvm;

using System.Collections.ObjectModel;

using GalviVan.App;
using GalviVan.EventStore;
using GalviVan.UI;
using Yummy.Logging;
using Yummy.Types;
using Yummy.Sync;

using Yummy.WpfShell.Common;


namespace Yummy.WpfShell
{
    /// <summary>
    /// WPF ViewModel for the window.
    /// 
    /// For Star/Expression Blend, we need a parameterless constructor that sets this up.
    /// For injected dependencies, we use a parameterized constructor.
    /// 
    /// Until the initial startup login is done, this may have null fields and properties.
    /// </summary>
    public class MainViewModel : BindableBase
    {
        private readonly ISyncMaster syncMaster;
        private readonly List<IScreen> mainScreens;
        /// <summary>
        /// Created by each constructor and exposed through SyncVM; Initialise awaits its Start
        /// before any screen is shown.
        /// </summary>
        private readonly SyncStatusViewModel syncVM;
        private readonly ObservableCollection<ScreenCategory> categories;
        private readonly FMSUpdateService updater;
        private readonly IMessageStream uiStream;
        private readonly ILoggerFacade logger;
        private bool isInitialised = false;
        private Dictionary<string, string> config;
        /// <summary>
        /// Built once and swapped into NoInternetVM to show the overlay, or replaced by null to
        /// hide it; _loadingVM works the same way for LoadingVM.
        /// </summary>
        private NoInternetViewModel _noInternetVM;
        private LoadingViewModel _loadingVM;
        private string InstallerFilePath;


        /// <summary>
        /// A boundary used by the WPF window. Unused.
        /// </summary>
        public Rect RestoreBounds { get; set; }


        public double WindowTop { get; set; }

        public double WindowLeft { get; set; }

        /// <summary>
        /// Backed by _windowWidth, which starts at 500; the neighbouring auto-properties start at
        /// 0.
        /// </summary>
        public double WindowWidth
        {
            get
            {
                return _windowWidth;
            }
            set
            {
                _windowWidth = value;
            }
        }

        public double WindowHeight { get; set; }

        /// <summary>
        /// Stored as the enum's name; any text other than "Maximized" or "Minimized" reads back as
        /// Normal.
        /// </summary>
        public WindowState WindowState
        {
            get
            {
                if (windowState == "Maximized") return WindowState.Maximized;
                else if (windowState == "Minimized") return WindowState.Minimized;
                else return WindowState.Normal;
            }
            set
            {
                windowState = value.ToString();
            }
        }
        private double defaultWidth = 900; private double defaultHeight = 600; private double _windowWidth = 500;
        private string windowState = "Normal";
        private string restoreBoundsKey = "WindowRestoreBounds";
        private string windowStateKey = "WindowState";


        /// <summary>
        /// Title normally - version/mode
        /// </summary>
        public string TitleText { get; set; }

        /// <summary>
        /// Text for user for any reason
        /// </summary>
        public string TitleBarMessage { get; set; }


        /// <summary>
        /// User's name
        /// </summary>
        public string FriendlyName { get; set; }


        /// <summary>
        /// Edm roles assigned by identity organisation
        /// </summary>
        public string UserRoles { get; set; }


        /// <summary>
        /// Information about the app's version
        /// </summary>
        public string VersionString { get; set; }


        /// <summary>
        /// Used to jump to somewhere
        /// </summary>
        public string NextRequestedTenantCode { get; set; }

        public SyncStatusViewModel SyncVM
        {
            get { return syncVM; }
        }

        /// <summary>
        /// Categories appear in the order their names first occur among the injected screens; they
        /// are not sorted.
        /// </summary>
        public ObservableCollection<ScreenCategory> ScreenCategories
        {
            get { return categories; }
        }



        /// <summary>
        /// The currently-displayed main screen
        /// </summary>
        private INavigationAware currentScreen;
        public INavigationAware CurrentScreen
        {
            get { return currentScreen; }
            // Raises on every assignment; displayTheScreen compares first so OnNavigatedTo is not
            // repeated.
            private set
            {
                currentScreen = value;
                RaisePropertyChanged("CurrentScreen");
            }
        }


        private LoadingViewModel loadingVM;
        public LoadingViewModel LoadingVM
        {
            get { return loadingVM; }
            // Also raises IsLoading, because IsLoading is computed from this field and cannot
            // notify by itself.
            private set
            {
                loadingVM = value;
                RaisePropertyChanged("LoadingVM");
                RaisePropertyChanged("IsLoading");
            }
        }


        private NoInternetViewModel noInternetVM;
        public NoInternetViewModel NoInternetVM
        {
            get { return noInternetVM; }
            // Also raises NoInternet for the same reason; a null value hides the overlay.
            private set
            {
                noInternetVM = value;
                RaisePropertyChanged("NoInternetVM");
                RaisePropertyChanged("NoInternet");
            }
        }

        /// <summary>
        /// True exactly while an overlay view model is set.
        /// </summary>
        public bool NoInternet { get { return noInternetVM != null; } }

        public bool IsLoading { get { return loadingVM != null; } }

        public string UpdaterTitle { get; private set; }
        public string UpdaterMessage { get; private set; }
        public bool IsUpdating { get; private set; }
        public bool CanLaunchInstaller { get; private set; }
        public string ApiServer { get; private set; }

        public DelegateCommand<IScreen> ShowScreenCommand { get; private set; }
        public DelegateCommand<IScreen> ShowConfigCommand { get; private set; }
        public DelegateCommand LaunchUpdateCommand { get; private set; }
        public DelegateCommand ExitCommand { get; private set; }



        /// <summary>
        /// Parameterless constructor is for Star/Expression Blend
        /// </summary>
        public MainViewModel()
        {
            // Sample values for the design surface.
            TitleText = "Yummy vX"; TitleBarMessage = "Welcome"; FriendlyName = "Pat Example"; WindowWidth = 800; WindowHeight = 550;

            mainScreens = new List<IScreen>();
            _noInternetVM = new NoInternetViewModel(syncMaster);
            _loadingVM = new LoadingViewModel();
            makeCategories(mainScreens);
            syncVM = new SyncStatusViewModel();
        }


        /// <summary>
        /// DI constructor makes an instance with support for its UI components. 
        /// This can be built into the WPF host's DI container for use by our startup stuff.
        /// e.g Populating the list of screens
        /// </summary>
        public MainViewModel(
            ISyncMaster syncMaster,
            IEventSyncer eventSyncer,
            List<IScreen> mainScreens,
            FMSUpdateService updater,
            IMessageStream uiStream,
            ILoggerFacade logger)
        {
            // Throws ArgumentNullException for a null syncMaster, mainScreens, updater or logger.
            this.syncMaster = syncMaster ?? throw new ArgumentNullException("syncMaster");
            this.mainScreens = mainScreens ?? throw new ArgumentNullException("mainScreens");
            this.updater = updater ?? throw new ArgumentNullException("updater");
            // uiStream is the one dependency allowed to be null; in that case the stream
            // subscription below is skipped.
            this.uiStream = uiStream;
            this.logger = logger ?? throw new ArgumentNullException("logger");

            // The sync status view model receives the same sync master, stream and logger as this
            // class.
            syncVM = new SyncStatusViewModel(syncMaster, eventSyncer, uiStream, logger);
            _noInternetVM = new NoInternetViewModel(syncMaster);
            _loadingVM = new LoadingViewModel();

            // Categories are built once here, so ScreenCategories keeps this set of category
            // names.
            IEnumerable<ScreenCategory> c = makeCategories(mainScreens);
            categories = new ObservableCollection<ScreenCategory>(c);

            ShowScreenCommand = new DelegateCommand<IScreen>(ExecuteShowScreen);

            // The web client reports a lost connection on the stream; a pull that comes up to date shows it is back.
            uiStream?.Subscribe<InternetStateMessage>(e => NoInternetVM = e.TBody.Connected ? null : _noInternetVM);
            // Only UpToDate changes the overlay here, by clearing it; other statuses leave it as
            // the stream last set it.
            syncMaster.SyncStatusChanged.Subscribe(s => { if (s == SyncerStatus.UpToDate) NoInternetVM = null; });
        }


        public async Task Initialise()
        {
            // A second call throws InvalidOperationException.
            if (isInitialised) throw new InvalidOperationException("already initialised");

            ShowScreenCommand = new DelegateCommand<IScreen>(ExecuteShowScreen);
            ShowConfigCommand = new DelegateCommand<IScreen>(ExecuteShowConfig);

            LaunchUpdateCommand = new DelegateCommand(ExecuteLaunchUpdate);
            ExitCommand = new DelegateCommand(AppExit);
            RaisePropertyChanged(string.Empty); // a window bound before Initialise picks up the commands

            // Picks the lowest-Order screen of the first category. Example: screens (Reports, 2),
            // (Home, 5), (Reports, 1) give categories Reports then Home, so the result is
            // (Reports, 1). With no categories, ?. yields null.
            IScreen screenInstance = categories.FirstOrDefault()?.Screens.FirstOrDefault();

            if (screenInstance == null)
            {
                TitleBarMessage = "No home page!";
            }

            // Overwrites any selection stored through ShowScreenCommand before Initialise.
            selectedScreen = screenInstance;

            initUpdater();

            // No screen and the loading overlay are shown while the sync starts.
            CurrentScreen = null;
            LoadingVM = _loadingVM;
            // If Start throws, Initialise ends with that exception before isInitialised is set.
            await syncVM.Start();
            // Set only after the sync start, so a screen chosen during the await is merely stored.
            // That choice is then the one displayed below.
            isInitialised = true;

            displayTheScreen(selectedScreen);
        }



        private IScreen selectedScreen;


        /// <summary>
        /// After Initialise: moving from A to B calls A's OnNavigatedFrom, then B's OnNavigatedTo.
        /// Re-choosing the shown screen does nothing. Null clears the selection and CurrentScreen
        /// without calling OnNavigatedTo.
        /// </summary>
        private void ExecuteShowScreen(IScreen screen)
        {
            if (selectedScreen != null && isInitialised && selectedScreen != screen)
            {
                selectedScreen.ScreenViewModel.OnNavigatedFrom();
            }

            if (screen != null)
            {
                selectedScreen = screen;

                if (isInitialised)
                {
                    displayTheScreen(selectedScreen);
                }
            }
            else
            {
                selectedScreen = null;
                CurrentScreen = null;
            }
        }


        private void ExecuteShowConfig(IScreen configScreen)
        {
        }

        /// <summary>
        /// Runs the path stored by readyToInstall through the shell, then shuts the application
        /// down.
        /// </summary>
        private void ExecuteLaunchUpdate()
        {
            Process p = new Process();
            p.StartInfo = new ProcessStartInfo(InstallerFilePath);
            p.StartInfo.UseShellExecute = true;
            p.Start();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Close the app
        /// </summary>
        private void AppExit()
        {
            Application.Current.Shutdown();
        }



        /// <summary>
        /// LoadingVM is cleared in both branches, so the end of Initialise always hides the loading
        /// overlay, even with no home screen.
        /// </summary>
        private void displayTheScreen(IScreen screen)
        {
            if (screen != null)
            {
                INavigationAware vm = screen.ScreenViewModel;
                if (CurrentScreen != vm)
                {
                    CurrentScreen = vm;
                    vm.OnNavigatedTo();
                }

                LoadingVM = null;
            }
            else
            {
                CurrentScreen = null;
                LoadingVM = null;
            }
        }



        /// <summary>
        /// produce all categories from collection of screens, populated with ordered screens
        /// Note - NOT ordering categories - we need to do that later.
        /// </summary>
        /// <param name="screens"></param>
        private IEnumerable<ScreenCategory> makeCategories(IEnumerable<IScreen> screens)
        {
            // Distinct keeps category names in order of first appearance, and ToArray fixes that
            // list. Each category gets its screens sorted by Order; OrderBy is stable, so equal
            // Orders keep list order. Each per-category sequence stays lazy and is re-filtered
            // over the screens every time it is enumerated.
            return screens
                .Select(a => a.Category)
                .Distinct()
                .ToArray()
                .Select(a => new ScreenCategory(a,
                                screens.Where(s => s.Category == a)
                                .OrderBy(b => b.Order)))
                .ToArray();
        }



        /// <summary>
        /// The window tells us about how it's looking.
        /// </summary>
        public void SetDimensions(int w, int h, int left, int top, WindowState windowState)
        {
            // Nothing notifies from these setters, so the explicit RaisePropertyChanged calls
            // below update the bindings.
            WindowWidth = w;
            WindowHeight = h;
            WindowLeft = left;
            WindowTop = top;
            WindowState = windowState;
            RaisePropertyChanged("WindowWidth");
            RaisePropertyChanged("WindowHeight");
            RaisePropertyChanged("WindowLeft");
            RaisePropertyChanged("WindowTop");
            RaisePropertyChanged("WindowState");
        }



        private void initUpdater()
        {
            // All four handlers are attached before the check is started.
            updater.FoundNewVersion.Subscribe(foundNewVersion);
            updater.DownloadProgressed.Subscribe(downloadProgressed);
            updater.GotAProblem.Subscribe(gotAProblem);
            updater.ReadyToInstall.Subscribe(readyToInstall);
            updater.CheckForUpdatesAsync(delaySeconds: 60);

            // Starting state: version title, "Latest", not updating, and the installer not
            // launchable.
            UpdaterTitle = $"FMS Version {updater.CurrentVersion}";
            UpdaterMessage = "Latest";
            ApiServer = updater.ApiServer;
            IsUpdating = false;
            CanLaunchInstaller = false;

            raiseUpdater();
        }

        /// <summary>
        /// The new-version text is raised first and stays shown for 5000 ms before the download is
        /// started.
        /// </summary>
        private async void foundNewVersion(SemVersion v)
        {
            UpdaterMessage = $"new version is {v}";
            IsUpdating = true;
            raiseUpdater();

            await Task.Delay(5000);

            updater.BeginDownloadAsync();
        }

        /// <summary>
        /// Stops the updating state but leaves CanLaunchInstaller as it was.
        /// </summary>
        private async void gotAProblem(string message)
        {
            UpdaterMessage = message;
            IsUpdating = false;
            raiseUpdater();
        }

        private async void downloadProgressed(ProgressMessage p)
        {
            // Example: a ProgressPercent of 42 shows "Downloading 42%".
            UpdaterMessage = $"Downloading {p.ProgressPercent}%";
            raiseUpdater();
        }

        private async void readyToInstall(string installerPath)
        {
            // Stores the path that ExecuteLaunchUpdate runs and enables launching it in the same
            // notification batch.
            InstallerFilePath = installerPath;
            UpdaterMessage = "Update pending";
            CanLaunchInstaller = true;
            raiseUpdater();
        }

        private void raiseUpdater()
        {
            // One batch for all five updater properties, since their setters never notify.
            RaisePropertyChanged("UpdaterTitle");
            RaisePropertyChanged("UpdaterMessage");
            RaisePropertyChanged("IsUpdating");
            RaisePropertyChanged("CanLaunchInstaller");
            RaisePropertyChanged("ApiServer");
        }

    }

}
