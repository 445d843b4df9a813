/*
 * A view model for setting up pallet numbers. It shows the organisation's current reserved number
 * range, whether that range is maxing out, and the pallet numbers this user and station have
 * claimed but not used. Reads go through the pallet query. Reserve and claim send commands on the
 * message stream and then read the values again. Reserve and claim are enabled only while the
 * station is pallet master. Becoming master saves that flag to local config and re-evaluates all
 * three commands, so bound buttons swap state. On navigation, runQuery loads all three values.
 */
namespace ZensaRix.Shed
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Prism.Commands;
    using Yummy.App;
    using Yummy.Central;
    using GalviVan.UI;
    using Yummy.Packing;
    using Yummy.Types;

    public class ShedConfigViewModel : NavigationViewModelBase
    {
        private readonly IPalletQuery palletQuery;
        private readonly IMessageStream messageStream;
        private readonly FarmAppSettings farmApp;
        private int palletNumberRangeLimitForOrg;
        private int palletNumberClaimLimitForUser;
        private string orgCode;
        private ReservedCentralNumberRange? orgRange;
        /// <summary>
        /// A zero-width range for the organisation, with RangeStart and RangeEnd both 0. It stands
        /// in whenever the query returns null, so OrgRange bindings always get a range object.
        /// </summary>
        private ReservedCentralNumberRange orgRangeNull;
        private bool isPalletMaster;

        /// <summary>
        /// Sets only the display names. The query, stream, settings and commands are left unset.
        /// </summary>
        public ShedConfigViewModel()
        {
            this.Username = "JackPack";
            this.StationName = "PalletPack-PC";
        }

        public ShedConfigViewModel(
            IMessageStream ms,
            IPalletQuery palletQuery,
            FarmAppSettings farmApp,
            int palletNumberRangeLimitForOrg,
            int palletNumberClaimLimitForUser,
            bool isPalletMaster)
        {
            this.messageStream = ms;
            this.palletQuery = palletQuery;
            this.farmApp = farmApp;
            this.palletNumberRangeLimitForOrg = palletNumberRangeLimitForOrg;
            this.palletNumberClaimLimitForUser = palletNumberClaimLimitForUser;
            // The org code is read once here and used by every query. ExecuteReserve and
            // ExecuteClaim read farmApp.Org.Code again instead.
            this.orgCode = farmApp.Org.Code;
            this.orgRangeNull = new ReservedCentralNumberRange { OrgCode = orgCode, RangeEnd = 0, RangeStart = 0 };
            this.orgRange = this.orgRangeNull;
            this.Username = farmApp.YummyUser.Username;
            this.StationName = farmApp.StationName;
            this.isPalletMaster = isPalletMaster;

            // Each predicate reads isPalletMaster when it is evaluated. Its result only reaches
            // the UI when RaiseCanExecuteChanged is called after the flag changes.
            this.ReserveOrgRangeCommand = new DelegateCommand(this.ExecuteReserve, () => { return this.isPalletMaster; });
            this.CheckIsMaxedOutCommand = new DelegateCommand(this.ExecuteCheckIsMaxed);
            this.GetClaimedUnusedCommand = new DelegateCommand(this.ExecuteGetClaimed);
            this.ClaimUserRangeCommand = new DelegateCommand(this.ExecuteClaim, () => { return this.isPalletMaster; });
            this.MakeMeMasterCommand = new DelegateCommand(this.ExecuteMakeMeMaster, () => { return !this.isPalletMaster; });
        }

        public ReservedCentralNumberRange? OrgRange
        {
            get { return this.orgRange; }
        }

        public bool? IsMaxedOut { get; private set; }

        public IEnumerable<int>? ClaimedPalletNumbers { get; private set; }

        public string Username { get; private set; }

        public string StationName { get; private set; }

        public bool IsPalletMaster
        {
            get { return this.isPalletMaster; }
        }

        public DelegateCommand GetClaimedUnusedCommand { get; private set; }

        public DelegateCommand CheckIsMaxedOutCommand { get; private set; }

        public DelegateCommand ReserveOrgRangeCommand { get; private set; }

        public DelegateCommand ClaimUserRangeCommand { get; private set; }

        public DelegateCommand MakeMeMasterCommand { get; private set; }

        private async void ExecuteGetClaimed()
        {
            var claimed = await this.palletQuery.GetClaimedUnusedAsync(orgCode, this.farmApp.YummyUser.Username, this.farmApp.StationName);
            // Sorted ascending, so claimed numbers 105, 101 and 103 show as 101, 103, 105. OrderBy
            // is deferred, so the sort runs each time the sequence is enumerated.
            this.ClaimedPalletNumbers = claimed.OrderBy(a => a);
            this.OnPropertyChanged("ClaimedPalletNumbers");
        }

        private async void ExecuteCheckIsMaxed()
        {
            // Each result raises its own change notification as soon as it arrives, so the
            // maxed-out flag can update before the range does.
            this.IsMaxedOut = await this.palletQuery.IsCurrentRangeMaxingOutAsync(this.orgCode);
            this.OnPropertyChanged("IsMaxedOut");

            var orgRange = await this.palletQuery.GetCurrentReservedRangeAsync(orgCode);
            this.orgRange = orgRange ?? orgRangeNull;
            this.OnPropertyChanged("OrgRange");
        }

        private async void ExecuteReserve()
        {
            // Each send gets a fresh Guid. The size requested is the organisation limit passed to
            // the constructor.
            var cmd = new ReserveCentralPalletNumbersForOrgCommand
                  (Guid.NewGuid(),
                  this.farmApp.Org.Code,
                  this.palletNumberRangeLimitForOrg);

            await this.messageStream.SendAsync(cmd);

            // This refreshes the maxed-out flag and the range after the send completes. It is not
            // awaited, so this method returns before the refreshed values arrive.
            this.ExecuteCheckIsMaxed();
        }



        private async void ExecuteClaim()
        {
            var cmd = new ClaimCentralPalletNumbersForClientAppCommand(Guid.NewGuid(),
                this.farmApp.Org.Code,
                this.farmApp.YummyUser.Username,
                this.farmApp.StationName,
                this.palletNumberClaimLimitForUser);

            // send command
            await this.messageStream.SendAsync(cmd);

            // As Reserve re-reads the range, the claimed numbers are re-read so the claim shows.
            this.ExecuteGetClaimed();
        }

        private async void ExecuteMakeMeMaster()
        {
            // The flag is saved before the in-memory field changes. If Save throws, the lines
            // below do not run, and the view model stays non-master.
            this.farmApp.LocalConfig.Set("palletmaster", true);
            await this.farmApp.LocalConfig.Save();
            this.isPalletMaster = true;
            this.OnPropertyChanged("IsPalletMaster");
            // All three commands depend on the flag. After this, reserve and claim become enabled
            // and make-me-master becomes disabled.
            this.ReserveOrgRangeCommand.RaiseCanExecuteChanged();
            this.ClaimUserRangeCommand.RaiseCanExecuteChanged();
            this.MakeMeMasterCommand.RaiseCanExecuteChanged();
        }

        public async override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            // Awaited, so the queries start only after the base navigation handling has run.
            await runQuery();
        }

        /// <summary>
        /// Reads the range, then the maxed-out flag, then the claims, one after another. Unlike
        /// ExecuteGetClaimed, the claimed numbers are not sorted here, so they keep the order the
        /// query returns.
        /// </summary>
        private async Task runQuery()
        {
            var orgRange = await this.palletQuery.GetCurrentReservedRangeAsync(orgCode);
            this.orgRange = orgRange ?? orgRangeNull;
            this.OnPropertyChanged("OrgRange");

            this.IsMaxedOut = await this.palletQuery.IsCurrentRangeMaxingOutAsync(orgCode);
            this.OnPropertyChanged("IsMaxedOut");

            this.ClaimedPalletNumbers = await this.palletQuery.GetClaimedUnusedAsync(orgCode, this.farmApp.YummyUser.Username, this.farmApp.StationName);
            this.OnPropertyChanged("ClaimedPalletNumbers");
        }
    }
}
