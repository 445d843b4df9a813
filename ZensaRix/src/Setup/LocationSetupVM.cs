/*
 * Drives an editable list of locations. LoadAsync fetches every location, wraps each in a
 * LocationEditVM and subscribes to its save, delete, archive and unarchive request streams.
 * LocationsList sorts the wrappers by name. When a user asks to save, archive or unarchive, a
 * command goes through the message stream. On success the local item is updated and the view
 * refreshed, and on failure a message is shown instead. Adding works in two steps:
 * StartAddingCommand creates a blank placeholder to edit, and saving that placeholder routes into
 * ExecuteAdd.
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
using Yummy.Types;
using Yummy.WpfShell.Common;

namespace ZensaRix.Setup
{
	public class LocationSetupVM : NavigationViewModelBase, ISetupPage
	{
		private readonly ILocationQuery locationQuery;
		private readonly IMessageStream mediator;
		private bool isLoading;
		private string? message;
		private LocationEditVM? selectedItem;

		public bool IsSuperUser { get; private set; }

		public override string Title => "Locations";

		/// <summary>
		/// Holds the one save subscription on the current blank placeholder. It is kept apart from
		/// subscriptions so LoadAsync does not drop it.
		/// </summary>
		private readonly List<IDisposable> newSubs = new();

		/// <summary>
		/// Holds the four request subscriptions of each loaded or newly added location. LoadAsync
		/// and OnNavigatedFrom dispose and clear them.
		/// </summary>
		private readonly List<IDisposable> subscriptions = [];

		public LoadingViewModel LoadingVM { get; } = new();

		public LocationSetupVM(ILocationQuery locationQuery, IMessageStream messageStream)
		{
			this.locationQuery = locationQuery;
			mediator = messageStream;
			StartAddingCommand = new(ExecuteStartAdding);
			Locations = [];
			// With live sorting, a location added to or renamed in Locations moves to its name
			// position through LocationComparer, without rebuilding the view.
			LocationsList = new(Locations)
			{
				CustomSort = new LocationComparer(),
				IsLiveSorting = true,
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

		public string? Message
		{
			get => message;
			set
			{
				message = value;
				OnPropertyChanged(nameof(Message));
			}
		}

		public ObservableCollection<LocationEditVM> Locations { get; private set; }

		public ListCollectionView LocationsList { get; private set; }

		/// <summary>
		/// True only while the selection is the unsaved placeholder made by ExecuteStartAdding. The
		/// SelectedItem setter also raises a change for this property because it derives from the
		/// selection.
		/// </summary>
		public bool AddingItem => SelectedItem != null && SelectedItem.IsBlank;

		public LocationEditVM? SelectedItem
		{
			get => selectedItem;
			set
			{
				selectedItem = value;
				OnPropertyChanged(nameof(SelectedItem));
				OnPropertyChanged(nameof(AddingItem));
			}
		}

		public DelegateCommand StartAddingCommand { get; private set; }

		private void ExecuteStartAdding()
		{
			// Id -1 marks the placeholder as not yet stored, because the real id only exists after
			// the create command succeeds.
			var bpm = new Location(-1, null, null, null, null, null, null, false);
			SelectedItem = new LocationEditVM(bpm, true);
			// Disposes the save subscription of any earlier placeholder, so an abandoned blank
			// item can no longer trigger an add.
			if (newSubs.Count > 0)
			{
				foreach (var sub in newSubs)
				{
					sub.Dispose();
				}
				newSubs.Clear();
			}
			// A blank item only needs SaveChanges, because deleting or archiving something never
			// stored does not apply.
			newSubs.Add(SelectedItem.SaveChangesRequested.Subscribe(SaveChanges));
			SelectedItem.EditCommand.Execute();
		}

		private async void ExecuteAdd()
		{
			IsLoading = true;
			var request = SelectedItem!.ToInstance();
			// Names are compared case-insensitively here, so "Depot" is rejected when "depot"
			// exists.
			if (Locations.Any(a => a.LocationName.ToLower() == request.LocationName.ToLower()))
			{
				IsLoading = false;
				await ShowMessageAsync("A location with the same name already exists");
				return;
			}
			CreateLocationCommand msg = new(Guid.NewGuid(), request.LocationName, request.Timezone, request.Region, request.State, request.OrgCode, request.CostCentreCode);
			var result = await mediator.SendAsync(msg);
			if (result.Success)
			{
				try
				{
					// The create result carries no stored location, so the list is re-read and the
					// new entry is matched by its exact name to get the stored values, including
					// its id. If two entries match, SingleOrDefault throws and the catch reloads
					// the page.
					var allLocationsResult = await locationQuery.GetAllAsync();
					request = allLocationsResult.SingleOrDefault(a => a.LocationName == request.LocationName);
					if (request == null)
					{
						await LoadAsync();
						IsLoading = false;
						await ShowMessageAsync("Something went wrong, page has been reloaded");
						SelectedItem = default;
						return;
					}
					var rk = new LocationEditVM(request, false);
					Locations.Add(rk);
					subscriptions.Add(rk.SaveChangesRequested.Subscribe(SaveChanges));
					subscriptions.Add(rk.DeleteRequested.Subscribe(DeleteItem));
					subscriptions.Add(rk.ArchiveRequested.Subscribe(ArchiveItem));
					subscriptions.Add(rk.UnarchiveRequested.Subscribe(UnarchiveItem));
					SelectedItem = rk;
					IsLoading = false;
					await ShowMessageAsync("Item added successfully");
				}
				catch
				{
					await LoadAsync();
					IsLoading = false;
					await ShowMessageAsync("Something went wrong, page has been reloaded");
				}
			}
			else
			{
				IsLoading = false;
				await ShowMessageAsync("Location add failed: " + result.Message);
			}
		}

		private async void SaveChanges(SetupEditVMBase<Location> request)
		{
			IsLoading = true;
			// A blank request is a placeholder that has never been stored, so saving it means
			// creating it.
			if (request.IsBlank)
			{
				ExecuteAdd();
				return;
			}
			if (request.EntityIdDisplay < 0)
			{
				IsLoading = false;
				await ShowMessageAsync("Unknown item");
				return;
			}
			var backup = request.GetBackup();
			var newItem = request.ToInstance();
			UpdateLocationCommand msg = new(Guid.NewGuid(), newItem.Id, newItem.LocationName, newItem.Timezone, newItem.State, newItem.OrgCode, newItem.Region, newItem.CostCentreCode);
			var result = await mediator.SendAsync(msg);
			if (result.Success)
			{
				request.IsBeingEdited = false;
				// Refresh re-sorts the view in case the edit changed the name.
				LocationsList.Refresh();
				IsLoading = false;
				await ShowMessageAsync("Changes saved successfully");
			}
			else
			{
				IsLoading = false;
				await ShowMessageAsync("Update failed: " + result.Message);
			}
		}

		private async void DeleteItem(SetupEditVMBase<Location> request)
		{
			// Every delete request is answered with this message and nothing is sent.
			await ShowMessageAsync("Locations cannot be deleted");
		}

		private async void ArchiveItem(SetupEditVMBase<Location> request)
		{
			IsLoading = true;
			var item = request.ToInstance();
			ArchiveLocationCommand msg = new(Guid.NewGuid(), item.Id);
			var result = await mediator.SendAsync(msg);
			if (result.Success)
			{
				// The accepted archive event is also published, after the command succeeds and
				// before the local item is flagged.
				LocationArchivedEvent ev = msg.Accept();
				await mediator.SendAsync(ev);
				request.IsBeingEdited = false;
				request.Archived = true;
				LocationsList.Refresh();
				IsLoading = false;
				await ShowMessageAsync($"Location [{item.LocationName}] was archived");
			}
			else
			{
				IsLoading = false;
				await ShowMessageAsync("Could not archive item: " + result.Message);
			}
		}

		private async void UnarchiveItem(SetupEditVMBase<Location> request)
		{
			IsLoading = true;
			var item = request.ToInstance();
			ExhumeLocationCommand msg = new(Guid.NewGuid(), item.Id);
			var result = await mediator.SendAsync(msg);
			if (result.Success)
			{
				LocationExhumedEvent ev = msg.Accept();
				await mediator.SendAsync(ev);
				request.IsBeingEdited = false;
				request.Archived = false;
				LocationsList.Refresh();
				IsLoading = false;
				await ShowMessageAsync($"Location [{item.LocationName}] was exhumed");
			}
			else
			{
				IsLoading = false;
				await ShowMessageAsync("Could not unarchive item: " + result.Message);
			}
		}

		/// <summary>
		/// Shows the text for 3000 ms and then clears it. Callers that await it return only after
		/// the message is gone.
		/// </summary>
		private async Task ShowMessageAsync(string message)
		{
			Message = message;
			await Task.Delay(3000);
			Message = null;
		}

		public async Task LoadAsync()
		{
			IsLoading = true;
			// The selection and list are cleared before the query, so the view shows nothing while
			// loading.
			SelectedItem = default;
			Locations.Clear();
			Location[] result = (from a in await locationQuery.GetAllAsync()
								 orderby a.LocationName
								 select a).ToArray();
			// Old subscriptions are disposed before the new wrappers are made, so no earlier item
			// can still call these handlers.
			foreach (var sub in subscriptions)
			{
				sub.Dispose();
			}
			subscriptions.Clear();
			foreach (var item in result)
			{
				var x = new LocationEditVM(item, false);
				subscriptions.Add(x.SaveChangesRequested.Subscribe(SaveChanges));
				subscriptions.Add(x.DeleteRequested.Subscribe(DeleteItem));
				subscriptions.Add(x.ArchiveRequested.Subscribe(ArchiveItem));
				subscriptions.Add(x.UnarchiveRequested.Subscribe(UnarchiveItem));
				Locations.Add(x);
			}
			IsLoading = false;
		}

		public override void OnNavigatedFrom()
		{
			base.OnNavigatedFrom();
			// Both subscription lists are emptied on leaving the page, including the placeholder
			// subscription that LoadAsync keeps.
			if (subscriptions != null)
			{
				foreach (var item in subscriptions)
				{
					item.Dispose();
				}
				foreach (var item in newSubs)
				{
					item.Dispose();
				}
				subscriptions.Clear();
				newSubs.Clear();
			}
		}

		public override void OnNavigatedTo()
		{
			base.OnNavigatedTo();
		}
	}

	public class LocationComparer : IComparer
	{
		/// <summary>
		/// Nulls sort first. Non-null arguments are assumed to be LocationEditVM instances and are
		/// ordered by the string CompareTo of LocationName.
		/// </summary>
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

			LocationEditVM first = (x as LocationEditVM)!;
			LocationEditVM second = (y as LocationEditVM)!;

			return first.LocationName.CompareTo(second.LocationName);
		}
	}
}
