/*
 * Coordinates the shed screen: it owns the pallet and sale sheets, listens to their events, and
 * switches ScreenState between summary, pallet, sale, build, fix and config views. Before entering
 * a build, fix, new-sale or config view it saves the current state in returnToState, and cancel
 * handlers restore it. Pallet numbers come from a central number store, which is topped up through
 * RunANumberCheck whenever it yields no number, with the outcome shown in NumberMessage. Packed,
 * fixed and opened events from the sheets are forwarded to the message stream before the view
 * changes. IsWorking and ScreenState gate the New sale and New pallet commands.
 */
using Prism.Commands;
using Prism.Events;
using System;
using System.Linq;
using System.Threading.Tasks;
using Yummy;
using Yummy.App;
using Yummy.Central;
using GalviVan.UI;
using Yummy.Packing;
using Yummy.Sales;
using Yummy.Types;

namespace ZensaRix.Shed
{
	public class ShedViewModel : NavigationViewModelBase
	{
		readonly IEventAggregator eventAggregator;
		readonly IMessageStream messageStream;
		readonly ISaleQuery saleQuery;
		readonly IClientCentralPalletNumberStore centralNumberStore;

		readonly PalletSearchBladeModel palletSearchBlade;
		readonly ShedPalletsViewModel shedPalletsSheet;
		readonly PalletBuildViewModel palletBuild;
		readonly PalletFixViewModel palletFix;
		readonly PalletInShedViewModel palletInShed;
		readonly FarmAppSettings app;

		readonly SaleSearchBladeModel saleSearchBlade;
		readonly ShedSalesViewModel shedSalesSheet;
		readonly SaleOpenViewModel saleOpenSheet;
		readonly SaleWorkViewModel saleWorkSheet;

		readonly ShedConfigViewModel shedConfig;

		/// <summary>
		/// Set only while a refresh runs; every command handler and both CanExecute checks refuse
		/// to act while it is true.
		/// </summary>
		bool isWorking = false;
		bool isPalletMaster;

		string numberMessage;
		ShedScreenStates screenState;
		/// <summary>
		/// The screen to go back to when a build, fix or new sale ends without result; each entry
		/// point overwrites it with the screen it leaves.
		/// </summary>
		ShedScreenStates returnToState;

		public ShedViewModel()
		{
			palletSearchBlade = new PalletSearchBladeModel();
			shedPalletsSheet = new ShedPalletsViewModel();
			palletInShed = new PalletInShedViewModel();
			palletBuild = new PalletBuildViewModel();
			palletFix = new PalletFixViewModel();

			saleSearchBlade = new SaleSearchBladeModel();
			shedSalesSheet = new ShedSalesViewModel();
			saleOpenSheet = new SaleOpenViewModel();
			saleWorkSheet = new SaleWorkViewModel();

			shedConfig = new ShedConfigViewModel();

			screenState = ShedScreenStates.ShedSummary;
			isPalletMaster = true;
		}

		public ShedViewModel(
			IEventAggregator agg, 
			IMessageStream messageStream,
			ISaleQuery saleQuery,
			IClientCentralPalletNumberStore centralNumberStore,
			PalletSearchBladeModel palletSearchBlade,
			ShedPalletsViewModel shedPalletsSheet,
			PalletInShedViewModel palletInShed,
			PalletBuildViewModel palletBuild,
			PalletFixViewModel palletFix,
			FarmAppSettings appSettings,

			SaleSearchBladeModel saleSearchBlade,
			ShedSalesViewModel shedSalesSheet,
			SaleOpenViewModel saleOpenSheet,
			SaleWorkViewModel saleWorkSheet,
			ShedConfigViewModel shedConfig,

			bool isPalletMaster
		)
		{
			this.eventAggregator = agg;
			this.messageStream = messageStream;
			this.saleQuery = saleQuery;
			this.centralNumberStore = centralNumberStore;

			this.palletSearchBlade = palletSearchBlade;
			this.shedPalletsSheet = shedPalletsSheet;
			this.palletInShed = palletInShed;
			this.palletBuild = palletBuild;
			this.palletFix = palletFix;

			this.saleSearchBlade = saleSearchBlade;
			this.shedSalesSheet = shedSalesSheet;
			this.saleOpenSheet = saleOpenSheet;
			this.saleWorkSheet = saleWorkSheet;

			this.shedConfig = shedConfig;

			this.isPalletMaster = isPalletMaster;

			// Child sheets talk back only through these subscriptions, so each handler below runs
			// when its sheet raises the matching event.
			this.palletBuild.Packed.Subscribe(onPalletPacked);
			this.palletBuild.Done.Subscribe(onBuildDone);

			this.palletSearchBlade.PalletSelected.Subscribe(palletSearchBlade_onPalletSelected);
			this.palletSearchBlade.PalletChosen.Subscribe(palletSearchBlade_onPalletChosen);
			this.palletSearchBlade.PalletAdded.Subscribe(palletSearchBlade_onTryAddPallet);

			this.palletInShed.Deleted.Subscribe(palletInShed_onPalletDeleted);
			this.palletInShed.Fixing.Subscribe(palletInShed_onPalletFixing);

			this.palletFix.Fixed.Subscribe(onPalletFixed);
			this.palletFix.Done.Subscribe(onPalletFixDone);

			// The Pallets sheet's New pallet obeys the same rules as the shed's own.
			this.shedPalletsSheet.StartNewBuild.Subscribe(cmd => { if (CanNewPallet()) onStartBuild(cmd); });


			this.saleOpenSheet.Opened.Subscribe(onSaleOpened);
			this.saleOpenSheet.Done.Subscribe(onSaleDone);

			this.saleSearchBlade.SaleSelected.Subscribe(saleSearch_onSaleSelected);

			this.shedSalesSheet.StartOpenSale.Subscribe(onStartOpenSale);

			this.saleWorkSheet.Done.Subscribe(onWorkSheetDone);

			// "Make me pallet master" on the config sheet takes effect at once, not after a restart.
			this.shedConfig.PropertyChanged += shedConfig_PropertyChanged;

			ShedConfigCommand = new DelegateCommand(ExecuteShedConfig);
			NewSaleCommand = new DelegateCommand(ExecuteNewSale, CanNewSale);
			NewPalletCommand = new DelegateCommand(ExecuteNewPallet, CanNewPallet);
			TestCommand = new DelegateCommand(ExecuteTest);
			// Refresh is the only command whose CanExecute is a lambda, tied to IsWorking alone.
			RefreshCommand = new DelegateCommand(ExecuteRefresh, () => !IsWorking);

			screenState = ShedScreenStates.ShedSummary;

			// Both list sheets load at construction so the summary has data before the first
			// navigation.
			this.shedPalletsSheet.OnNavigatedTo();
			this.shedSalesSheet.OnNavigatedTo();

			app = appSettings;
			// Read once here, so a role change takes effect only on a new instance.
			IsCentralCommander = app.YummyUser.IsInRole("CentralCommander");
			messageStream.Subscribe<ZensaRix.Sales.PullSaleChangesRequest>(pullSalesAsRequested);
		}

		public bool IsWorking
		{
			get { return isWorking; }
			set
			{
				isWorking = value;

				OnPropertyChanged(nameof(IsWorking));
			}
		}

		//setting to true does  not mean you're a Central Commander
		//  but means you CAN SWITCH into that mode
		public bool IsCentralCommander { get; private set; }

		public string NumberMessage
		{
			get { return numberMessage; }
			set
			{
				numberMessage = value;
				OnPropertyChanged(nameof(NumberMessage));
			}
		}

		public SaleSearchBladeModel SaleSearchBlade { get { return saleSearchBlade; } }
		public ShedSalesViewModel ShedSalesSheet { get { return shedSalesSheet; } }
		public SaleOpenViewModel SaleOpenSheet { get { return saleOpenSheet; } }
		public SaleWorkViewModel SaleWorkSheet { get { return saleWorkSheet; } }

		public PalletSearchBladeModel PalletSearch { get { return palletSearchBlade; } }
		public PalletBuildViewModel PalletBuild { get { return palletBuild; } }
		public PalletFixViewModel PalletFix { get { return palletFix; } }
		public PalletInShedViewModel PalletInShed { get { return palletInShed; } }
		public ShedPalletsViewModel ShedPallets { get { return shedPalletsSheet; } }

		public ShedConfigViewModel ShedConfig { get { return shedConfig; } }

		public ShedScreenStates ScreenState
		{
			get { return screenState; }
			set
			{
				this.screenState = value;
				// Both New commands depend on the screen state, so their CanExecute is re-checked
				// on every switch.
				OnPropertyChanged(nameof(ScreenState));
				NewSaleCommand.RaiseCanExecuteChanged();
				NewPalletCommand.RaiseCanExecuteChanged();
			}
		}

		public bool IsPalletMaster
		{
			get { return isPalletMaster; }
		}

		public DelegateCommand ShedConfigCommand { get; private set; }
		public DelegateCommand CentralShedConfigCommand { get; private set; }
		public DelegateCommand TestCommand { get; private set; }
		public DelegateCommand NewSaleCommand { get; private set; }
		public DelegateCommand NewPalletCommand { get; private set; }
		public DelegateCommand RefreshCommand { get; private set; }

		void ExecuteShedConfig()
		{
			if (IsWorking) { return; }

			// Saved so the screen in use before the config sheet can be restored.
			returnToState = ScreenState;
			this.ScreenState = ShedScreenStates.ShedConfig;
			this.shedConfig.OnNavigatedTo();

		}

		async void ExecuteTest()
		{
			if (IsWorking) { return; }

			await runTest();
		}

		void ExecuteNewSale()
		{
			if (IsWorking) { return; }

			onStartOpenSale(new StartOpenSaleCommand());
		}

		async void ExecuteRefresh()
		{
			if (IsWorking) { return; }

			// raise() runs after each change of IsWorking so buttons grey out during the refresh
			// and come back after it.
			IsWorking = true;
			raise();

			// The three refreshes run in parallel and IsWorking clears only when all have
			// finished.
			await Task.WhenAll(
				saleSearchBlade.Refresh(),
				palletSearchBlade.Refresh(),
				saleWorkSheet.Refresh()
			);

			IsWorking = false;
			raise();
		}

		void ExecuteNewPallet()
		{
			if (IsWorking) { return; }

			StartPalletBuildCommand cmd = new StartPalletBuildCommand();

			onStartBuild(cmd);
		}



		/// <summary>
		/// Blocked while a pallet is being built or a sale opened, so only one of those flows runs
		/// at a time.
		/// </summary>
		bool CanNewSale()
		{
			if (IsWorking) { return false; }
			if (ScreenState == ShedScreenStates.BuildPallet) { return false; }
			if (ScreenState == ShedScreenStates.OpenSale) { return false; }

			return true;
		}

		bool CanNewPallet()
		{
			if (IsWorking) { return false; }
			// Unlike a new sale, a new pallet also needs this PC to be pallet master.
			if (!isPalletMaster) { return false; }
			if (ScreenState == ShedScreenStates.BuildPallet) { return false; }
			if (ScreenState == ShedScreenStates.OpenSale) { return false; }

			return true;
		}

		/// <summary>
		/// Example: store empty on the first try, RunANumberCheck tops it up, the second try gives
		/// a number and the build starts; if it is still empty only NumberMessage changes and the
		/// screen stays as it was.
		/// </summary>
		async void onStartBuild(StartPalletBuildCommand cmd)
		{
			//just in case, to avoid deleting/cancelling the pallet while it's being built
			SaleBeingWorkedOnMessage msg = new SaleBeingWorkedOnMessage(null);
			await messageStream.SendAsync(msg);

			int? palletNo = centralNumberStore.GrabNextCentralPalletNumber();
			if (palletNo == null)
			{
				await RunANumberCheck();

				palletNo = centralNumberStore.GrabNextCentralPalletNumber();
				if (palletNo == null)
				{
					NumberMessage = "Pallet Number PROBLEM! Contact Support.";
					return;
				}
			}

			await palletBuild.BuildANewPallet(palletNo.Value);

			// returnToState is taken after the build sheet is loaded but before switching, so a
			// cancelled build returns to the screen the user came from.
			returnToState = ScreenState;
			this.ScreenState = ShedScreenStates.BuildPallet;

		}

		async void onPalletPacked(PalletPackedEvent msg)
		{
			// The event is forwarded before the screen changes, so the message stream handles the
			// pallet before it is shown.
			await messageStream.SendAsync(msg);

			string str;
			int? palletNo = centralNumberStore.GrabNextCentralPalletNumber();
			if (palletNo != null)
			{
				str = $"Next pallet number: {palletNo.Value} (pool size: {centralNumberStore.Pool.Count()})";
				NumberMessage = str;
			} else
			{
				// No number left after packing: RunANumberCheck tops up the store and updates
				// NumberMessage itself.
				await RunANumberCheck();
			}

			ScreenState = ShedScreenStates.SinglePallet;
			// The search is re-run for today so the just-packed pallet is in the list before it is
			// chosen by its guid.
			await palletSearchBlade.RunQuery("Today", true);
			palletSearchBlade.ChooseThisPallet(msg.PalletGuid);
		}

		async void shedConfig_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only a pallet master change matters; other config properties are ignored.
			if (e.PropertyName != nameof(ShedConfigViewModel.IsPalletMaster)) { return; }

			isPalletMaster = shedConfig.IsPalletMaster;
			OnPropertyChanged(nameof(IsPalletMaster));
			// raise() re-checks New pallet, which depends on isPalletMaster, and the number check
			// then refreshes NumberMessage for the new role.
			raise();
			await RunANumberCheck();
		}

		async void palletInShed_onPalletDeleted(Guid palletGuid)
		{
			this.ScreenState = returnToState;
		}

		async void palletInShed_onPalletFixing(Pallet pallet)
		{
			await palletFix.FixThisPallet(pallet);

			returnToState = ScreenState;
			this.ScreenState = ShedScreenStates.FixPallet;
		}

		/// <summary>
		/// A build that did something has already moved to SinglePallet in onPalletPacked, so only
		/// an empty finish restores returnToState.
		/// </summary>
		void onBuildDone(bool didSomething)
		{
			if (!didSomething)
			{
				this.ScreenState = returnToState;
			}
		}

		async void onPalletFixed(PalletFixedEvent msg)
		{
			await messageStream.SendAsync(msg);

			// Like a packed pallet, a fixed one is shown on its own after the list refreshes.
			this.ScreenState = ShedScreenStates.SinglePallet;
			await palletSearchBlade.Refresh();
			palletSearchBlade.ChooseThisPallet(msg.PalletGuid);
		}

		void onPalletFixDone(bool didSomething)
		{
			if (!didSomething)
			{
				this.ScreenState = returnToState;
			}
		}


		async void onStartOpenSale(StartOpenSaleCommand cmd)
		{
			//just in case, to avoid deleting/cancelling the pallet while it's being built
			SaleBeingWorkedOnMessage msg = new SaleBeingWorkedOnMessage(null);
			await messageStream.SendAsync(msg);

			returnToState = ScreenState;
			this.ScreenState = ShedScreenStates.OpenSale;

			await this.saleOpenSheet.StartANewSale();
		}

		async void onSaleOpened(SaleOpenedEvent cmd)
		{
			// The new sale is announced first, then the list is refreshed so SelectThisSale can
			// find it.
			await messageStream.SendAsync(cmd);

			this.ScreenState = returnToState;
			await saleSearchBlade.Refresh();
			this.saleSearchBlade.SelectThisSale(cmd.Info.SaleGuid);
		}



		/// <summary>
		/// A cancelled new sale goes to the summary, not to returnToState; a successful one is
		/// handled by onSaleOpened.
		/// </summary>
		void onSaleDone(bool didSomething)
		{
			if (!didSomething)
			{
				this.ScreenState = ShedScreenStates.ShedSummary;
				return;
			}
		}


		async void onWorkSheetDone(Guid? saleGuid)
		{
			await saleSearchBlade.Refresh();
			await palletSearchBlade.Refresh();

			// goToSummary only switches if the summary is not already shown.
			goToSummary();
		}

		async void palletSearchBlade_onPalletSelected(Pallet pallet)
		{
			// Plain selection is ignored on these screens; it acts on Pallets, SinglePallet,
			// FixPallet or ShedConfig.
			if (ScreenState == ShedScreenStates.BuildPallet) { return; }
			if (ScreenState == ShedScreenStates.OpenSale) { return; }
			if (ScreenState == ShedScreenStates.ShedSummary) { return; }
			if (ScreenState == ShedScreenStates.SingleSale) { return; }

			returnToState = ScreenState;

			// A cleared selection goes back to the pallet list, reloading it when leaving a single
			// pallet so its contents are current.
			if (pallet == null)
			{
				if (this.ScreenState == ShedScreenStates.SinglePallet)
				{
					this.shedPalletsSheet.OnNavigatedTo();
				}

				this.ScreenState = ShedScreenStates.Pallets;
				return;
			}

			this.ScreenState = ShedScreenStates.SinglePallet;
			await palletInShed.Load(pallet);
		}

		async void palletSearchBlade_onPalletChosen(Pallet pallet)
		{
			if (ScreenState == ShedScreenStates.BuildPallet) { return; }
			if (ScreenState == ShedScreenStates.OpenSale) { return; }

			// Moving from one pallet to another keeps the saved screen, so going back still
			// reaches the screen before the first pallet.
			if (ScreenState != ShedScreenStates.SinglePallet)
			{
				returnToState = ScreenState;
			}

			if (pallet == null)
			{
				if (this.ScreenState == ShedScreenStates.SinglePallet)
				{
					this.shedPalletsSheet.OnNavigatedTo();
				}

				this.shedPalletsSheet.OnNavigatedTo();
				this.ScreenState = ShedScreenStates.Pallets;
				return;
			}

			this.ScreenState = ShedScreenStates.SinglePallet;
			await palletInShed.Load(pallet);
		}

		async void palletSearchBlade_onTryAddPallet(Pallet pallet)
		{
			if (ScreenState == ShedScreenStates.BuildPallet) { return; }
			if (ScreenState == ShedScreenStates.OpenSale) { return; }
			if (ScreenState == ShedScreenStates.ShedSummary) { return; }

			returnToState = ScreenState;

			// A pallet is added only while a single sale is open; on other allowed screens the
			// call just saves returnToState.
			if (ScreenState == ShedScreenStates.SingleSale && pallet != null)
			{
				await this.saleWorkSheet.TryToAddPallet(pallet);
			}
		}


		async void saleSearch_onSaleSelected(Sale s)
		{
			if (ScreenState == ShedScreenStates.BuildPallet) { return; }
			if (ScreenState == ShedScreenStates.OpenSale) { return; }

			returnToState = ScreenState;

			// A cleared sale selection returns to the summary.
			if (s == null)
			{
				await goToSummary();
				return;
			}

			await goToThisSale(s);
		}



		async Task<ResultMessage<object>> pullSalesAsRequested(IEnvelope<ZensaRix.Sales.PullSaleChangesRequest> msg)
		{
			return ResultMessage<object>.Succeed("", "");
		}


		async Task goToSummary(bool force = false)
		{
			// force re-runs the switch even when the summary is already shown.
			if (ScreenState != ShedScreenStates.ShedSummary || force)
			{
				// A null guid announces that no sale is being worked on any more.
				SaleBeingWorkedOnMessage msg = new SaleBeingWorkedOnMessage(null);
				await messageStream.SendAsync(msg);

				ScreenState = ShedScreenStates.ShedSummary;
				shedSalesSheet.OnNavigatedTo();
			}
		}

		async Task goToThisSale(Sale sale)
		{
			// Selecting the sale already loaded does nothing, so its sheet is not reloaded.
			if (ScreenState == ShedScreenStates.SingleSale)
			{
				if (sale.SaleGuid == saleWorkSheet.SaleGuid) { return; }
			}

			ScreenState = ShedScreenStates.SingleSale;
			await saleWorkSheet.Load(sale);

			// The sale guid is announced only after the sheet has loaded the sale.
			SaleBeingWorkedOnMessage msg = new SaleBeingWorkedOnMessage(sale.SaleGuid);
			await messageStream.SendAsync(msg);
		}


		public override async void OnNavigatedTo()
		{
			base.OnNavigatedTo();

			saleSearchBlade.OnNavigatedTo();
			palletSearchBlade.OnNavigatedTo();

			await RunANumberCheck();
		}

		async Task RunANumberCheck()
		{
			// Non-master PCs never touch the number store; they only get the explanation message.
			if (isPalletMaster == false)
			{
				NumberMessage = "Pallets can only be created on a shed PC";
				return;
			}


			// EnsurePlenty tops up the pool; a failed result's message is shown as is.
			ResultMessage numberResult = await centralNumberStore.EnsurePlenty();

			string str;
			if (numberResult.Success)
			{
				// A full pool can still give no number when the skip rule leaves nothing above
				// the last one assigned.
				int? palletNo = centralNumberStore.GrabNextCentralPalletNumber();
				str = palletNo.HasValue
					? $"Next pallet number: {palletNo.Value} (pool size: {centralNumberStore.Pool.Count()})"
					: "Pallet Number PROBLEM! Contact Support.";
			} else
			{
				str = numberResult.Message;
			}

			NumberMessage = str;
		}

		private void raise()
		{
			// Called after IsWorking or the pallet master setting changes, since the New commands'
			// CanExecute read both.
			NewSaleCommand.RaiseCanExecuteChanged();
			NewPalletCommand.RaiseCanExecuteChanged();
			CentralShedConfigCommand?.RaiseCanExecuteChanged();
			ShedConfigCommand.RaiseCanExecuteChanged();
		}

		private async Task runTest()
		{
			int dt = 18;

			// Sends ten packed events straight to the message stream, bypassing the build sheet
			// and onPalletPacked, each with the next number from the store.
			for (int i = 0; i < 10; i++)
			{
				int? palletNo = centralNumberStore.GrabNextCentralPalletNumber();
				if (palletNo != null)
				{
					string str = $"Next pallet number: {palletNo.Value} (pool size: {centralNumberStore.Pool.Count()})";
					NumberMessage = str;
					OnPropertyChanged(nameof(NumberMessage));
					await Task.Delay(100);
				}
				else
				{
					// When the store is empty the loop tops it up and retries once, stopping the
					// whole run if there is still no number.
					await RunANumberCheck();

					palletNo = centralNumberStore.GrabNextCentralPalletNumber();
					if (palletNo == null)
					{
						NumberMessage = "Pallet Number PROBLEM! Contact Support.";
						return;
					}
				}

				Guid buildId = Guid.NewGuid();

				PalletTray[] trays =
				[
					new PalletTray(
						null,
						Guid.NewGuid(), 2, new Guid("D1604602-C440-4AA3-9490-82C2ABDB138D"),
						"XL", "Firsts",
						36,
						null, dt
					)
				];

				PalletPackedEvent packed = new PalletPackedEvent(
					 Guid.NewGuid(),
					 buildId,
					 palletNo,
					 DateTimeOffset.Now,
					 DateTime.Today,
					 trays,
					 "tester",
					 null
				);
				await messageStream.SendAsync(packed);
			}


			// After the loop NumberMessage shows the number the next pallet would get, or runs a
			// number check when none is left.
			int? number = centralNumberStore.GrabNextCentralPalletNumber();
			if (number != null)
			{
				string str = $"Next pallet number: {number} (pool size: {centralNumberStore.Pool.Count()})";
				NumberMessage = str;
				OnPropertyChanged(nameof(NumberMessage));
			}
			else
			{
				await RunANumberCheck();
			}
		}
	}
}
