/*
 * Manages punnet types with their pay rates. LoadAsync fetches types and rates concurrently, wraps
 * each type in a PunnetTypePriceEditViewModel that shares the rate list, and subscribes to its
 * save, punnet-price, tray-price and delete requests. PunnetTypes shows them sorted with
 * PunnetTypeComparer. Each request sends a command through the message stream, and on success some
 * handlers publish a follow-up operation before updating the local item and showing a message.
 * Adding works in two steps: a blank placeholder is edited first, and saving it calls
 * ExecuteAddPunnetType. That method runs the injected syncer delegate, then re-reads types and
 * rates to find the stored entry.
 */
using Prism.Commands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using GalviVan.UI;
using Yummy.List;
using Yummy.Packing;
using Yummy.Types;
using Yummy.WpfShell.Common;

namespace ZensaRix.Setup
{
    /// <summary>
    /// Sorts non-archived punnet types before archived ones, with a null Archived counted as false,
    /// and then sorts by Description. For example, x archived true against y null gives true versus
    /// false, so the result is 1 and x goes after y. Nulls sort first.
    /// </summary>
    public class PunnetTypeComparer : IComparer
    {
        public int Compare(object? x, object? y)
        {
            if (x == null && y == null)
            {
                return 0;
            }
            else if (x == null)
            {
                return -1;
            }
            else if (y == null)
            {
                return 1;
            }

            PunnetTypePriceEditViewModel xVm = (x as PunnetTypePriceEditViewModel)!;
            PunnetTypePriceEditViewModel yVm = (y as PunnetTypePriceEditViewModel)!;

            int retVal = 0;
            if (xVm.Archived.GetValueOrDefault() != yVm.Archived.GetValueOrDefault())
            {
                retVal = xVm.Archived == true ? 1 : -1;
            }
            else
            {
                retVal = String.Compare(xVm.Description, yVm.Description);
            }
            return retVal;
        }
    }

    public class PackingPriceSetupViewModel : NavigationViewModelBase, ISetupPage
	{
		#region fields
		private readonly IPunnetTypeQuery punnetTypeQuery;
		private readonly IMessageStream mediator;
		/// <summary>
		/// Awaited after a successful create, before types and rates are queried again.
		/// </summary>
		private readonly Func<Task<ResultMessage>> punnetTypeSyncerHandle;
		private bool isLoading;
		private PunnetTypePriceEditViewModel? selectedItem;
		private readonly ObservableCollection<PunnetTypePriceEditViewModel> punnetTypes;
		/// <summary>
		/// One list built in LoadAsync and handed to every edit view model made there.
		/// </summary>
		private List<PunnetPayRate> rates;
		private string? message;
		#endregion

		public override string Title => "Punnets setup";

		private readonly List<IDisposable> subscriptions = [];

		public LoadingViewModel LoadingVM { get; } = new();

		public PackingPriceSetupViewModel(IPunnetTypeQuery punnetTypeQuery, IMessageStream messageStream, Func<Task<ResultMessage>> punnetTypeSyncerHandle)
		{
			this.punnetTypeQuery = punnetTypeQuery;
			mediator = messageStream;
			this.punnetTypeSyncerHandle = punnetTypeSyncerHandle;
			StartAddingCommand = new(ExecuteStartAddingPunnetType);
			punnetTypes = new ObservableCollection<PunnetTypePriceEditViewModel>();
			PunnetTypes = new(punnetTypes)
			{
				IsLiveSorting = true,
				CustomSort = new PunnetTypeComparer()
			};
		}

		public bool IsLoading
		{
			get => isLoading;
			set
			{
				isLoading = value;
				OnPropertyChanged(nameof(IsLoading));
			}
		}

		public PunnetTypePriceEditViewModel? SelectedItem
		{
			get => selectedItem;
			set
			{
				selectedItem = value;
				OnPropertyChanged(nameof(SelectedItem));
			}
		}

		public ListCollectionView PunnetTypes { get; private set; }

		public string? Message
		{
			get => message;
			set
			{
				message = value;
				OnPropertyChanged(nameof(Message));
			}
		}
		#region commands

		public DelegateCommand StartAddingCommand { get; private set; }

		private void ExecuteStartAddingPunnetType()
		{
			// Id -1 and the "Fill me" text make a blank placeholder with no rates. Its only
			// subscription is SaveChanges, and it is added to the shared list that LoadAsync or
			// OnNavigatedFrom disposes.
			SelectedItem = new(new(-1, "Fill me", "Fill me", 0, 0, false, 0, null, null, null, false, null, null, null), Array.Empty<PunnetPayRate>(), true);
			subscriptions.Add(SelectedItem.SaveChangesRequested.Subscribe(SaveChanges));
			SelectedItem.EditCommand.Execute();
		}

		private async void ExecuteAddPunnetType()
		{
			var request = SelectedItem!.ToReal();
			// PayPerPunnet must have been filled in during editing, because .Value is read without
			// a check.
			CreatePunnetTypeCommand msg = new(Guid.NewGuid(), request, SelectedItem.PayPerPunnet!.Value);
			var result = await mediator.SendAsync(msg);
			if(result.Success)
			{
				IEnumerable<PunnetType> punnetTypes;
				IEnumerable<PunnetPayRate> rates;
				try
				{
					await punnetTypeSyncerHandle();
					var pTask = punnetTypeQuery.GetAllAsync();
					var rTask = punnetTypeQuery.GetRatesAsync();
					await Task.WhenAll(pTask, rTask);
					punnetTypes = await pTask;
					// A failed rate query is turned into an exception so the catch below reloads
					// the page and shows its message.
					if ((await rTask).Success)
					{
						rates = (await rTask).Result!;
					}
					else
					{
						throw new Exception((await rTask).Message);
					}
					// The create result gives no id, so the new type is found by matching eight
					// fields. With no match the page reloads. With more than one match
					// SingleOrDefault throws and the catch reloads it instead.
					request = punnetTypes.SingleOrDefault(a => a.Description == request.Description &&
					a.PayslipDesc == request.PayslipDesc &&
					a.Weight == request.Weight &&
					a.DefaultTrayCount == request.DefaultTrayCount &&
					a.Archived == request.Archived &&
					a.IsSeconds == request.IsSeconds &&
					a.FreshInnerUnitCode == request.FreshInnerUnitCode &&
					a.FreshOuterUnitCode == request.FreshOuterUnitCode);
					if (request == null)
					{
						await LoadAsync();
						await ShowMessageAsync("Something went wrong, page has been reloaded");
						return;
					}
				}
				catch (Exception ex)
				{
					await LoadAsync();
					await ShowMessageAsync("Something went wrong " + ex.Message + " , page has been reloaded");
					return;
				}
				var vm = new PunnetTypePriceEditViewModel(request, rates, false);
				// this. is needed because a local named punnetTypes hides the field within this
				// method.
				this.punnetTypes.Add(vm);
				subscriptions.Add(vm.SaveChangesRequested.Subscribe(SaveChanges));
				subscriptions.Add(vm.SetPunnetPriceRequested.Subscribe(SetPunnetPay));
				subscriptions.Add(vm.SetTrayPriceRequested.Subscribe(SetTrayPay));
				subscriptions.Add(vm.DeleteRequested.Subscribe(DeletePunnetType));
				SelectedItem = vm;
				await ShowMessageAsync("Punnet type added successfully");
			}
			else
			{
				await ShowMessageAsync("Adding punnet type failed: " + result.Message);
			}
		}
		#endregion

		private async Task ShowMessageAsync(string message)
		{
			Message = message;
			await Task.Delay(3000);
			Message = null;
		}

		public async Task LoadAsync()
		{
			IsLoading = true;
			punnetTypes.Clear();
			try
			{
				// Both queries start before either is awaited, so they run concurrently. A failed
				// rate result throws into the catch, which leaves the list empty and shows the
				// reason.
				var resTask = punnetTypeQuery.GetRatesAsync();
				var punnetTypesTask = punnetTypeQuery.GetAllAsync();
				await Task.WhenAll(resTask, punnetTypesTask);
				var punnetTypesResult = await punnetTypesTask;
				var res = await resTask;
				if (!res.Success)
				{
					throw new Exception(res.Message);
				}

				rates = new List<PunnetPayRate>(res.Result);
				punnetTypes.Clear();
				// Subscriptions are replaced only after the fetch succeeded, so a failed load
				// keeps the earlier ones.
				foreach (var item in subscriptions)
				{
					item.Dispose();
				}
				subscriptions.Clear();
				foreach (var pt in punnetTypesResult)
				{
					var vm = new PunnetTypePriceEditViewModel(pt, rates, false);
					subscriptions.Add(vm.SaveChangesRequested.Subscribe(SaveChanges));
					subscriptions.Add(vm.SetPunnetPriceRequested.Subscribe(SetPunnetPay));
					subscriptions.Add(vm.SetTrayPriceRequested.Subscribe(SetTrayPay));
					subscriptions.Add(vm.DeleteRequested.Subscribe(DeletePunnetType));
					this.punnetTypes.Add(vm);
				}
				IsLoading = false;
			}
			catch (Exception ex)
			{
				IsLoading = false;
				await ShowMessageAsync("Fetching data failed: " + ex.Message);
			}
		}

		private async void SaveChanges(SetupEditVMBase<PunnetTypePriceEditViewModel> changedVM)
		{
			IsLoading = true;
			if(changedVM.IsBlank)
			{
				ExecuteAddPunnetType();
				IsLoading = false;
				return;
			}
			// The backup gives the values from before editing, and the update command carries the
			// before and after versions.
			var original = changedVM.GetBackup().ToReal();
			var newInfo = changedVM.ToInstance().ToReal();
			UpdatePunnetTypeInfoCommand cmd = new(Guid.NewGuid(),original, newInfo);
			var result = await mediator.SendAsync(cmd);
			if (result.Success)
			{
				// After the command succeeds, an operation with the new values is published as
				// well.
				PunnetTypeInfoUpdatedOperation add = new(Guid.NewGuid(),newInfo);
				await mediator.SendAsync(add);
				changedVM.IsBeingEdited = false;
				IsLoading = false;
				await ShowMessageAsync("Changes saved successfully");
			}
			else
			{
				IsLoading = false;
				await ShowMessageAsync("Update failed: " + result.Message);
			}
		}

		private async void DeletePunnetType(SetupEditVMBase<PunnetTypePriceEditViewModel> deletedVM)
		{
			IsLoading = true;
			var del = deletedVM.ToInstance().ToReal();
			DeletePunnetTypeCommand cmd = new(Guid.NewGuid(), del);
			var result = await mediator.SendAsync(cmd);
			if(result.Success)
			{
				PunnetTypeDeletedOperation msg = new(Guid.NewGuid(), del);
				await mediator.SendAsync(msg);
				// The request is removed by reference, so it must be the same instance that
				// LoadAsync or ExecuteAddPunnetType put in the collection.
				punnetTypes.Remove(deletedVM as PunnetTypePriceEditViewModel);
				SelectedItem = default;
				IsLoading = false;
				await ShowMessageAsync("Punnet type " + del.Description + " deleted");
			}
			else
			{
				IsLoading = false;
				await ShowMessageAsync("Deletion failed: " + result.Message);
			}
		}

		private async void SetTrayPay(PunnetTypePriceEditViewModel request)
		{
			EditPackingRatePerTrayCommand cmd = new(Guid.NewGuid(), request.ToReal(),request.NewTrayPay);
			var res = await mediator.SendAsync(cmd);
			if(res.Success)
			{
				// The new tray pay is copied into PayPerTray only once the command succeeds, so a
				// failure leaves the shown value unchanged.
				request.PayPerTray = request.NewTrayPay;
				await ShowMessageAsync("Tray price succesfully changed");
			}
			else
			{
				await ShowMessageAsync("Something went wrong + " + res.Message);
			}
		}

		private async void SetPunnetPay(PunnetPayRate request)
		{
			EditPackingRatePerPunnetCommand msg = new(Guid.NewGuid(), request);
			var res = await mediator.SendAsync(msg);
			if(res.Success)
			{
				// The item to update is looked up by PunnetTypeId. If it is not found, the change
				// is kept on the server side and the user is asked to reload.
				var find = punnetTypes.SingleOrDefault(a => a.PunnetTypeId == request.PunnetTypeId);
				if(find == null)
				{
					await ShowMessageAsync("Changes applied, local UI update failed, please reload the page");
				}
				else
				{
					find.PayPerPunnet = request.PayPerPunnet;
					find.PayPerPunnetPenalised = request.PayPerPunnetPenalised;
				}
			}
			else
			{
				await ShowMessageAsync("Something went wrong " + res.Message);
			}
		}

		public override void OnNavigatedFrom()
		{
			base.OnNavigatedFrom();
			// Disposes every subscription, including one on an unsaved placeholder, so no item can
			// call the handlers after leaving the page.
			if(subscriptions != null)
			{
                foreach (var sub in subscriptions)
                {
                    sub.Dispose();
                }
                subscriptions.Clear();

            }
		}
	}
}
