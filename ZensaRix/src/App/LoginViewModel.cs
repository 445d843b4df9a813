/*
 * Drives a sign-in screen. SigninCommand runs ExecuteSignin, which hands the credentials to
 * UserTokenService and requests a token. On success, TryFindUser stores the token and loads the
 * current user through IAccountRepository, then refills userOrgs, which backs the
 * UserOrganisations view. ChosenOrganisation follows that view's current item. IsSigningIn gates
 * the command through CanExecuteSignin while a request is running. The parameterless constructor
 * only fills sample organisations and has no services.
 */
using Prism.Commands;
using System;
using System.Collections.ObjectModel;
using System.Reflection.Metadata;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Windows.Data;
using Yummy.Central;
using GalviVan.App;
using GalviVan.UI;
using Yummy.Types;

namespace ZensaRix.App
{
    public class LoginViewModel : NavigationViewModelBase
    {
        private readonly UserTokenService tokenService;
        private readonly IAccountRepository accountRepo;
        /// <summary>
        /// Backing list for UserOrganisations; TryFindUser clears and refills it in place, so the
        /// existing view shows the new items without being replaced.
        /// </summary>
        private ObservableCollection<OrgUser> userOrgs;
        public ListCollectionView UserOrganisations { get; private set; }
        private string username;
        private bool rememberMe;
        private string token;
        private string password;
        /// <summary>
        /// Setting this re-evaluates CanExecuteSignin, which requires at least two characters.
        /// </summary>
        public string Username
        {
            get => username;
            set
            {
                username = value;
                SigninCommand.RaiseCanExecuteChanged();
            }
        }
        public bool RememberMe 
        { 
            get => rememberMe; 
            set => rememberMe = value;
        }
        public string Token 
        { 
            get => token; 
            set => token = value;
        }
        public string Password 
        { 
            get => password; 
            set => password = value;
        }

        public string Message { get;set; }

        public YummyUser? AuthenticatedUser { get; set; }

        /// <summary>
        /// Recomputed on every read; bindings only learn of a change through raise().
        /// </summary>
        public bool SigninSucceeded => AuthenticatedUser != null;

        bool isSigningIn;
        public bool IsSigningIn 
        { 
            get => isSigningIn;
            set 
            { 
                isSigningIn = value; 
                OnPropertyChanged(nameof(IsSigningIn));
            }
        }

        /// <summary>
        /// Null when the view is missing or has no current item, for example after
        /// MoveCurrentTo(null) when there are several organisations.
        /// </summary>
        public OrgUser? ChosenOrganisation => UserOrganisations == null ? null : UserOrganisations.CurrentItem as OrgUser;

        public DelegateCommand<string> SigninCommand { get; private set; }
        /// <summary>
        /// True once TryFindUser has added at least one organisation; bindings are notified from
        /// raise() and at the end of ExecuteSignin.
        /// </summary>
        public bool ShowOrgChooser => userOrgs.Count > 0;

        public LoginViewModel()
        {
            username = "user@farm.example";
            Message = "Please sign in";
            userOrgs = new ObservableCollection<OrgUser>();
            userOrgs.Add(new OrgUser("ayfarm", "demo", "demo", [""], [""], null));
            userOrgs.Add(new OrgUser("byfarm", "demo", "demo", [""], [""], null));
            userOrgs.Add(new OrgUser("cyfarm", "demo", "demo", [""], [""], null));
            userOrgs.Add(new OrgUser("dyfarm", "demo", "demo", [""], [""], null));
            userOrgs.Add(new OrgUser("eyfarm", "demo", "demo", [""], [""], null));
            userOrgs.Add(new OrgUser("fyfarm", "demo", "demo", [""], [""], null));
            userOrgs.Add(new OrgUser("gyfarm", "demo", "demo", [""], [""], null));
            userOrgs.Add(new OrgUser("hyfarm", "demo", "demo", [""], [""], null));
            userOrgs.Add(new OrgUser("iyfarm", "demo", "demo", [""], [""], null));

            UserOrganisations = new ListCollectionView(userOrgs);
            var user = new YummyUser(1, "demo", "demo", "demo@farm.example", [], [], userOrgs);
        }

        /// <summary>
        /// Creates the command with CanExecuteSignin as its guard and subscribes to CurrentChanged,
        /// so ChosenOrganisation refreshes whenever the selection moves.
        /// </summary>
        public LoginViewModel(UserTokenService tokenService, IAccountRepository accountRepo, string username, bool rememberMe, string password)
        {
            this.tokenService = tokenService;
            this.accountRepo = accountRepo;
            this.username = username;
            this.rememberMe = rememberMe;
            this.password = password;
            SigninCommand = new DelegateCommand<string>(ExecuteSignin, CanExecuteSignin);
            AuthenticatedUser = null;
            Message = "Please sign in";
            userOrgs = new ObservableCollection<OrgUser>();
            UserOrganisations = new ListCollectionView(userOrgs);
            UserOrganisations.CurrentChanged += UserOrganisations_CurrentChanged;
        }
        /// <summary>
        /// The argument is the password supplied with the command and shadows the field. Because
        /// the method is async void, every exception is caught here rather than by a caller.
        /// </summary>
        private async void ExecuteSignin(string password)
        {
            // Set before RaiseCanExecuteChanged so that CanExecuteSignin returns false and a
            // second click is blocked while the request runs.
            IsSigningIn = true;

            Message = $"Signing in...";
            OnPropertyChanged(nameof(Message));
            SigninCommand.RaiseCanExecuteChanged();
            try
            {
                tokenService.SetCredentials(username, password, rememberMe);
                ResultMessage result = await tokenService.RequestTokenAsync() ;
                if (result.Success)
                {
                    // After a successful request the token is read back from the service and
                    // passed on to TryFindUser.
                    token = tokenService.GetToken();
                    Message = $"Login succeeded";
                    OnPropertyChanged(nameof(Message));
                    await TryFindUser(token);
                    this.password = password;
                }
                else
                {
                    // Failure and exception both clear AuthenticatedUser and token, so
                    // SigninSucceeded reads false.
                    Message = $"Sign in failed. {result.Message}";
                    OnPropertyChanged(nameof(Message));
                    AuthenticatedUser = null;
                    token = null;
                }
            }
            catch (Exception e)
            {
                Message = $"Sign in failed. {e.Message}";
                OnPropertyChanged(nameof(Message));
                AuthenticatedUser = null;
                token = null;
            }
            // Reached on success, failure and exception alike; the button is enabled again.
            IsSigningIn = false;
            OnPropertyChanged(nameof(ShowOrgChooser));
            SigninCommand.RaiseCanExecuteChanged();
        }

        private bool CanExecuteSignin(string arg)
        {
            // For example, username "a" gives false, while "ab" with no sign-in in progress gives
            // true.
            return !IsSigningIn && username.Length >= 2;
        }

        public override async void OnNavigatedTo()
        {
            base.OnNavigatedTo();
        }

        /// <summary>
        /// The token is stored in the service before the current user is fetched, which keeps the
        /// two calls in that order. ExecuteSignin does not use the returned Success value.
        /// </summary>
        private async Task<bool> TryFindUser(string token)
        {
            await tokenService.SetToken(token);
            var m = await accountRepo.GetCurrentUserAsync();
            AuthenticatedUser = m.Result;
            // A null result clears the token and the organisations and shows the repository's
            // message; AuthenticatedUser was already set to null on the line above.
            if (m.Result == null)
            {
                this.token = null;
                this.Message = m.Message;
                userOrgs.Clear();

            }
            else
            {
                var user = m.Result;
                Message = $"Signed in. Welcome {user.Username}";
                userOrgs.Clear();
                foreach (var item in user.Organisations)
                {
                    userOrgs.Add(item);
                }
                // A single organisation is selected automatically. With zero or several, no item
                // is current and ChosenOrganisation stays null until the user picks one.
                if (userOrgs.Count == 1)
                {
                    UserOrganisations.MoveCurrentToFirst();
                }
                else
                {
                    UserOrganisations.MoveCurrentTo(null);
                }
            }

            // Notifies bindings of the derived properties changed above, whichever branch ran.
            raise();

            return m.Success;
        }

        private void UserOrganisations_CurrentChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(ChosenOrganisation));
        }

        /// <summary>
        /// Raises change notifications for the derived properties and Message, then re-evaluates
        /// the command guard.
        /// </summary>
        void raise() {
            OnPropertyChanged(nameof(SigninSucceeded));
            OnPropertyChanged(nameof(ChosenOrganisation));
            OnPropertyChanged(nameof(ShowOrgChooser));
            OnPropertyChanged(nameof(Message));
            SigninCommand.RaiseCanExecuteChanged();
        }
    }
}
