/*
 * Holds the bindable state for a WPF window: its position, size and state, title texts, a list of
 * main screens, and commands for switching screens, launching an installer and exiting. The caller
 * builds it with the screens and a logger, then calls Initialise exactly once. Initialise creates
 * the commands, selects the first screen in the list and displays it. Before that point,
 * ShowScreenCommand only records the choice. After it, switching screens tells the old screen's
 * view model it is being left and the new one it is being shown. SetDimensions lets the window
 * push its geometry back in and notify bindings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using GalviVan.UI;
using Yummy.Logging;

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
    public class ContractorWindowVM : BindableBase
    {
        private readonly ILoggerFacade logger;
        /// <summary>
        /// The list passed to the constructor; its first entry is the screen Initialise shows.
        /// </summary>
        private readonly List<IScreen> mainScreens;
        /// <summary>
        /// Set at the end of Initialise. It makes a second Initialise throw and decides whether
        /// ExecuteShowScreen navigates or only records the choice.
        /// </summary>
        private bool isInitialised = false;
        private Dictionary<string, string> config;
        private string InstallerFilePath;


        /// <summary>
        /// A boundary used by the WPF window. Unused.
        /// </summary>
        public Rect RestoreBounds { get; set; }


        public double WindowTop { get; set; }

        public double WindowLeft { get; set; }

        /// <summary>
        /// Backed by _windowWidth, which starts at 500, while the auto-properties around it start
        /// at 0.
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
        /// Stored as the enum's name. The getter maps "Maximized" and "Minimized" back and reads
        /// any other text as Normal.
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
        /// Returns the constructor's list itself rather than a copy, so changes the caller makes to
        /// that list appear here.
        /// </summary>
        public List<IScreen> Screens { get { return mainScreens; } }


        /// <summary>
        /// The currently-displayed main screen
        /// </summary>
        private INavigationAware currentScreen;
        public INavigationAware CurrentScreen
        {
            get { return currentScreen; }
            // Raises the change notification on every assignment, even of the same value;
            // displayTheScreen compares before assigning to avoid repeat navigation calls.
            private set
            {
                currentScreen = value;
                RaisePropertyChanged("CurrentScreen");
            }
        }

        /// <summary>
        /// These updater properties notify nothing on their own; raiseUpdater raises all five
        /// together.
        /// </summary>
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
        /// (Paraneterless constructor is for Star/Expression Blend)
        /// </summary>
        public ContractorWindowVM() { }


        /// <summary>
        /// Throws ArgumentNullException for a null screen list or logger. It creates
        /// ShowScreenCommand early, so a selection made before Initialise is only stored.
        /// </summary>
        public ContractorWindowVM(
            List<IScreen> mainScreens,
            ILoggerFacade logger)
        {
            this.mainScreens = mainScreens ?? throw new ArgumentNullException("mainScreens");
            this.logger = logger ?? throw new ArgumentNullException("logger");

            ShowScreenCommand = new DelegateCommand<IScreen>(ExecuteShowScreen);
        }


        public async Task Initialise()
        {
            // A second call throws InvalidOperationException.
            if (isInitialised) throw new InvalidOperationException("already initialised");

            ShowScreenCommand = new DelegateCommand<IScreen>(ExecuteShowScreen);
            ShowConfigCommand = new DelegateCommand<IScreen>(ExecuteShowConfig);

            LaunchUpdateCommand = new DelegateCommand(ExecuteLaunchUpdate);
            ExitCommand = new DelegateCommand(AppExit);

            // An empty list gives null here. The title bar then reports it, and
            // displayTheScreen(null) leaves CurrentScreen null.
            IScreen screenInstance = mainScreens.FirstOrDefault();

            if (screenInstance == null)
            {
                TitleBarMessage = "No home page!";
            }

            // Overwrites any selection recorded through ShowScreenCommand before Initialise.
            selectedScreen = screenInstance;

            initUpdater();

            // Set before the screen is displayed, so every later ShowScreenCommand navigates
            // straight away.
            isInitialised = true;
            displayTheScreen(selectedScreen);
        }




        /// <summary>
        /// The screen last chosen. It can be set while CurrentScreen is still null, before
        /// Initialise.
        /// </summary>
        private IScreen selectedScreen;


        /// <summary>
        /// Example: with A shown, choosing B calls A's OnNavigatedFrom and then, through
        /// displayTheScreen, B's OnNavigatedTo. Choosing A again while A is shown does nothing.
        /// Passing null still calls the old screen's OnNavigatedFrom once initialised, then clears
        /// both the selection and CurrentScreen.
        /// </summary>
        private void ExecuteShowScreen(IScreen screen)
        {
            if (selectedScreen != null && isInitialised && screen != selectedScreen)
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
        /// UseShellExecute lets the operating system open the path with its associated handler. The
        /// process is started before the application shuts down.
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
        }



        /// <summary>
        /// Compares view models, not screens, so showing the screen that is already current does
        /// not call OnNavigatedTo a second time.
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
            }
            else
            {
                CurrentScreen = null;
            }
        }



        /// <summary>
        /// The window tells us about how it's looking.
        /// </summary>
        public void SetDimensions(int w, int h, int left, int top, WindowState windowState)
        {
            // The property setters raise no notifications, so the five calls below are what update
            // bindings. The int arguments widen to double.
            WindowWidth = w;
            WindowHeight = h;
            WindowLeft = left;
            WindowTop = top;
            // Stored as text; for example, WindowState.Maximized becomes "Maximized" and reads
            // back as Maximized.
            WindowState = windowState;
            RaisePropertyChanged("WindowWidth");
            RaisePropertyChanged("WindowHeight");
            RaisePropertyChanged("WindowLeft");
            RaisePropertyChanged("WindowTop");
            RaisePropertyChanged("WindowState");
        }




        private void initUpdater()
        {
        }


        /// <summary>
        /// Raises all five updater properties at once, because their private setters never notify.
        /// </summary>
        private void raiseUpdater()
        {
            RaisePropertyChanged("UpdaterTitle");
            RaisePropertyChanged("UpdaterMessage");
            RaisePropertyChanged("IsUpdating");
            RaisePropertyChanged("CanLaunchInstaller");
            RaisePropertyChanged("ApiServer");
        }
    }
}
