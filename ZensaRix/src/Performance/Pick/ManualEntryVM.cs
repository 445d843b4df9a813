/*
 * Lets a user key in pick records by hand, one line per employee ID with a weight and an outer
 * count, and sends them as a single PickRecordAddedEvent through the message stream. LoadSession
 * must run first: loadLists fills the employee, cultivar, tray and punnet lists that Load,
 * CheckData and validateInput read, and Load then narrows blocks and containers to one division
 * and location. Changing a line's employee ID calls CheckData through a subscription. On save,
 * validateInput checks the form, GetRecords turns lines into entries, and IsSaving keeps Save
 * disabled while sending.
 */
using Microsoft.Identity.Client;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Printing;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Yummy.App;
using GalviVan;
using GalviVan.Agronomy;
using GalviVan.DataStore;
using GalviVan.Lists;
using GalviVan.Performance;
using GalviVan.Picking;
using Yummy.List;
using Yummy.Performance;
using Yummy.Picking;
using Yummy.Types;

namespace ZensaRix.Performance.Pick
{
	public class ManualEntryVM : BindableBase, ISessionAction
	{
		readonly IMessageStream mediator;
		readonly FarmAppSettings farmApp;
		readonly BlockLocalQuery blockQuery;
		readonly IDivisionQuery divisionQuery;
		readonly ILocationQuery locationQuery;
		readonly ICultivarQuery cultivarQuery;
		readonly TrayDefinitionLocalQuery tdefQuery;
		readonly IPunnetTypeQuery punQuery;

		readonly Yummy.Employees.IEmployeeClient employeeQuery;
		/// <summary>
		/// Filled once by loadLists; CheckData looks each entered ID up here, so it stays null
		/// until a session has been loaded.
		/// </summary>
		List<Yummy.Employees.EmployeeSummary> employees;

		/// <summary>
		/// Set to today by the constructor and replaced by Load; validateInput joins its date part
		/// with WorkTimeText to form the pick time.
		/// </summary>
		DateTime workDate;
		List<Division> divisions;
		List<Location> locations;
		Division division;
		Location location;
		List<Cultivar> cultivars;
		List<TrayDefinition> trayDefinitions;
		List<PunnetType> punnetTypes;

		public ObservableCollection<PickItemVM> PickItems { get; private set; } = new ObservableCollection<PickItemVM>();
		public ObservableCollection<TrayDefinition> containers;
		/// <summary>
		/// Set twice: loadLists fills it with every block, then Load replaces it with only the
		/// blocks active on the work date.
		/// </summary>
		public List<Yummy.Agronomy.BlockDisplayVM> allblocks;
		/// <summary>
		/// Backing list for BlocksCV, holding only the active blocks of the loaded division and
		/// location, sorted by name.
		/// </summary>
		public ObservableCollection<Yummy.Agronomy.BlockDisplayVM> blocks;
		/// <summary>
		/// Holds only a time of day, which must parse when joined to a date, as 10:00 or 14:30 do.
		/// </summary>
		string workTimeText = "10:00";

		string validationMessage;
		/// <summary>
		/// One subscription per line in PickItems, rebuilt on every collection change so that only
		/// current lines report employee ID changes.
		/// </summary>
		public List<IDisposable> pickItemSubscriptions = new();

		bool isSaving;
		public ManualEntryVM()
		{
		}

		public ManualEntryVM(
			IMessageStream mediator,
			BlockLocalQuery blockQuery,
			IDivisionQuery divisionQuery,
			ILocationQuery locationQuery,
			ICultivarQuery cultivarQuery,
			TrayDefinitionLocalQuery tdefQuery,
			IPunnetTypeQuery punQuery,
			Yummy.Employees.IEmployeeClient employeeQuery,
			FarmAppSettings farmApp)
		{
			this.mediator = mediator;
			this.workDate = DateTime.Today;
			this.blockQuery = blockQuery;
			this.divisionQuery = divisionQuery;
			this.locationQuery = locationQuery;
			this.cultivarQuery = cultivarQuery;
			this.tdefQuery = tdefQuery;
			this.punQuery = punQuery;
			this.farmApp = farmApp;
			this.employeeQuery = employeeQuery;

			this.blocks = new ObservableCollection<Yummy.Agronomy.BlockDisplayVM>();
			// The view picks a block by moving this view's current item, which validateInput
			// reads; ContainersCV works the same way for container types.
			this.BlocksCV = new ListCollectionView(this.blocks);

			this.containers = new ObservableCollection<TrayDefinition>();
			this.ContainersCV = new ListCollectionView(containers);

			// Attached here so that lines added later, including those from Clear and
			// ensureEmptyLines, get subscribed.
			PickItems.CollectionChanged += PickItems_CollectionChanged;

			IsSaving = false;
			// CanSave only reads IsSaving, so every change of IsSaving is followed by
			// RaiseCanExecuteChanged to refresh the button.
			this.SavePicksCommand = new DelegateCommand(ExecuteSavePicks, CanSave);
		}

		private void PickItems_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Disposing all and resubscribing all avoids tracking which lines were added or
			// removed; a removed line stops calling CheckData and an added one starts.
			foreach (var item in pickItemSubscriptions)
			{
				item.Dispose();
			}
			pickItemSubscriptions.Clear();

			foreach (PickItemVM item in PickItems)
			{
				pickItemSubscriptions.Add(item.EmployeeIdChanged.Subscribe(CheckData));// resubscribe for items
			}
		}

		public string Title => "data entry";
		public DateTime WorkDate => workDate;
		public ListCollectionView BlocksCV { get; private set; }
		public ListCollectionView ContainersCV { get; private set; }

		public string ValidationMessage
		{
			get => validationMessage;
			set
			{
				validationMessage = value;
				RaisePropertyChanged("ValidationMessage");
			}
		}
		public string WorkTimeText
		{
			get => workTimeText;
			set
			{
				workTimeText = value;
				RaisePropertyChanged("WorkTimeText");
			}
		}

		public bool IsSaving
		{
			get => isSaving;
			set
			{
				isSaving = value;
				RaisePropertyChanged("IsSaving");
			}
		}

		/// <summary>
		/// Null until Load has set a division or location; Load raises change notices for both.
		/// </summary>
		public string DivisionName => division?.Name;
		public string LocationName => location?.LocationName;
		public DelegateCommand SavePicksCommand { get; private set; }

		/// <summary>
		/// async void: an exception or a failed result from SendAsync is reported here, and IsSaving
		/// is reset so Save is enabled again.
		/// </summary>
		async void ExecuteSavePicks()
		{
			// A validation failure returns before IsSaving is set, so Save stays enabled and the
			// message says what to change.
			var inp = validateInput();
			if (!inp.ok)
			{
				ValidationMessage = inp.msg;
				return;
			}

			ValidationMessage = "Saving";
			IsSaving = true;
			this.SavePicksCommand.RaiseCanExecuteChanged();

			// One entry per filled line, in line order; each becomes one ScannedPickRecord below
			// with its own new ID.
			var entries = ValidatedPickRecordEntry.GetRecords(inp);

			// The event carries the entry time, the station name from settings and the summed net
			// and empty weight of all entries; lines of 12.5 and 7.5 kg give 20.
			var pickRecordMsg = new PickRecordAddedEvent(
				Guid.NewGuid(),
				inp.time,
				null,
				entries.Select(r => new ScannedPickRecord(
					Guid.NewGuid(),
					r.EmployeeId,
					(null, Guid.Empty),
					inp.tdef.RangeStart,
					r.Numerator,
					r.Denominator,
					r.NetWeight,
					r.EmptyWeight,
					inp.blockId,
					null,
					null,
					(int)Math.Ceiling(r.OuterCount),
					Array.Empty<string>(),
					null)),
				farmApp.StationName,
				(double?)entries.Sum(a => a.EmptyWeight + a.NetWeight),
				null,
				40
				);

			// A thrown exception and a failed result end in the same branch, which shows the
			// reason and enables Save again.
			ResultMessage sent;
			try
			{
				sent = await mediator.SendAsync(pickRecordMsg);
			}
			catch (Exception ex)
			{
				sent = ResultMessage.Fail(ex.Message);
			}
			if (!sent.Success)
			{
				ValidationMessage = "Save failed: " + sent.Message;
				IsSaving = false;
				this.SavePicksCommand.RaiseCanExecuteChanged();
				return;
			}

			ValidationMessage = "Saved";
			// Clear drops every line and its subscription and leaves three blank lines for the
			// next entry.
			Clear();
			// Save stays disabled for this 5-second pause after sending, which stops a second
			// click from resending the same rows. The sent rows are cleared before the pause.
			await Task.Delay(5000);
			ValidationMessage = "";

			IsSaving = false;
			this.SavePicksCommand.RaiseCanExecuteChanged();
		}

		bool CanSave() => !IsSaving;

		/// <summary>
		/// Runs whenever a line's employee ID changes. SingleOrDefault expects each ID at most once
		/// in the employee list; an ID with no match shows Not found, and validateInput does not
		/// block it.
		/// </summary>
		void CheckData(PickItemVM item)
		{
			var e1 = employees.SingleOrDefault(a => a.EmployeeId == item.EmployeeId);
			item.EmployeeName = e1 == null ? "Not found" : e1.DisplayName;
			// Adding a line here raises CollectionChanged, which rebuilds every subscription.
			ensureEmptyLines();
			this.SavePicksCommand.RaiseCanExecuteChanged();
		}

		void addWorkLine() // actually add item
		{
			var item = new PickItemVM { };
			PickItems.Add(item);
		}

		void ensureEmptyLines()
		{
			// Adds one line when fewer than two lines lack a positive ID. With three lines and two
			// filled, 2 > 1, so a fourth is added; with one filled, 1 > 1 is false.
			if (PickItems.Where(a => a.EmployeeId > 0).Count() > (PickItems.Count - 2))
			{
				addWorkLine();
			}
		}

		void clearPickItems()
		{
			// Disposed here before PickItems.Clear, whose Reset event then finds no lines to
			// resubscribe.
			foreach (var item in pickItemSubscriptions)
			{
				item.Dispose();
			}
			pickItemSubscriptions.Clear();

			PickItems.Clear();
		}

		EntryReadResult validateInput()
		{
			// Parsed with the current culture; for WorkTimeText 10:00 the result is ten o'clock on
			// the work date.
			var time = DateTime.TryParse(workDate.ToString("yyyy-MM-dd") + " " + workTimeText, out var dt);
			if (!time)
			{
				return EntryReadResult.Failed("don't understand the time");
			}

			// Checks run in a fixed order and only the first failure is reported: time, container,
			// lines, zero weight, repeated ID, block.
			if (ContainersCV.CurrentItem is not TrayDefinition tdef)
			{
				return EntryReadResult.Failed("select a container type");
			}

			// filter empty lines
			var items = PickItems.Where(a => a.EmployeeId != null && a.EmployeeId != 0).AsEnumerable();
			// items is a deferred query over PickItems, so each Count or Any below runs it again.
			if (items.Count() == 0)
			{
				return EntryReadResult.Failed("enter data");
			}

			if (items.Any(a => a.Kgs == 0))
			{
				return EntryReadResult.Failed("zero quantity");
			}

			// check that employee autoid is not repeated
			if (items.Select(a => a.EmployeeId).Distinct().Count() != items.Count())
			{
				// With IDs 12, 7 and 12 the distinct count is 2 against 3 lines, and the message
				// names ID 12.
				var dupid = items.GroupBy(a => a.EmployeeId).Where(a => a.Count() > 1).FirstOrDefault();
				return EntryReadResult.Failed($"ID {dupid.Key} appears more than once");
			}

			if (BlocksCV.CurrentItem is not Yummy.Agronomy.BlockDisplayVM block)
			{
				return EntryReadResult.Failed("select a block");
			}

			// Null when no punnet type matches the container's tray type; GetRecords then uses a
			// denominator of 100.
			var pun = this.punnetTypes.FirstOrDefault(p => p.PunnetTypeId == tdef.TrayType);

			// Only lines with a positive ID are passed on, copied into a list so lines added or
			// removed afterwards don't change the result.
			var filteredP = PickItems.Where(a => a.EmployeeId != null && a.EmployeeId > 0).ToList();

			return EntryReadResult.Ok(
				time: dt,
				blockId: block.BlockId,
				tdef: tdef,
				pun: pun,
				pickItems: filteredP
				);
		}

		/// <summary>
		/// Holds either a failure message or the checked values; Failed leaves the values at
		/// defaults and nulls, so only ok tells which fields are usable.
		/// </summary>
		public record EntryReadResult(
			bool ok, string msg,
			DateTime time,
			int blockId,
			TrayDefinition tdef,
			PunnetType pun,
			IEnumerable<PickItemVM> pickItems
			)
		{
			public static EntryReadResult Failed(string msg) => new(false, msg, DateTime.MinValue, 0, null, null, null);

			public static EntryReadResult Ok(
				DateTime time,
				int blockId,
				TrayDefinition tdef,
				PunnetType pun,
				IEnumerable<PickItemVM> pickItems
				) =>
				new(true, null, time, blockId, tdef, pun, pickItems);
		};

		/// <summary>
		/// One line after validation, in the numbers the event needs; Numerator over Denominator
		/// equals the outer count, rounded to steps of one over the denominator.
		/// </summary>
		public record ValidatedPickRecordEntry(
			int EmployeeId,
			DateTime time,
			int BlockId,
			TrayDefinition TrayDefinition,
			int Denominator,
			int Numerator,
			float NetWeight,
			float EmptyWeight,
			decimal OuterCount)
		{
			public static IEnumerable<ValidatedPickRecordEntry> GetRecords(EntryReadResult entry)
			{
				var list = new List<ValidatedPickRecordEntry>();

				foreach (var a in entry.pickItems)
				{
					var type = "kgs";

					// type is always kgs here, so only the first branch of each condition runs. An
					// outer count of zero or less becomes 1.
					var outerCount = type == "kgs" && a.OuterCount > 0 ? a.OuterCount : 1M;
					var denominator = type == "kgs" ? (entry.pun == null ? 100 : entry.pun.DefaultTrayCount) : 100;
					// Math.Round on a decimal rounds halves to even. OuterCount 2.5 with a
					// DefaultTrayCount of 8 gives 20 over 8; no punnet type and OuterCount 0 give
					// 100 over 100.
					int numerator = type == "kgs" ? (int)Math.Round(outerCount * denominator, 0) : 100;

					// The empty weight is always 0, so each record's total weight is its net
					// weight.
					var box = 0f;

					list
					.Add(new ValidatedPickRecordEntry(
						(int)a.EmployeeId,
						entry.time,
						entry.blockId,
						entry.tdef,
						denominator,
						numerator,
						a.Kgs,
						box,
						outerCount
						));
				}

				return list;
			}
		}

		/// <summary>
		/// Needs loadLists to have run, since it reads cultivars and trayDefinitions; LoadSession
		/// calls both in that order.
		/// </summary>
		public async Task Load(DateTime workDate, Division division, Location location)
		{
			this.workDate = workDate;
			this.division = division;
			this.location = location;

			var all = await this.blockQuery.GetAllAsync();
			// Blocks are read again and kept only if active on the work date, replacing the list
			// built in loadLists.
			var validBlocks = Yummy.Agronomy.Block.FindActiveOnDate(all, WorkDate);
			this.allblocks = new List<Yummy.Agronomy.BlockDisplayVM>(
				 validBlocks.Select(a => Yummy.Agronomy.BlockDisplayVM.FromBlock(a, this.cultivars)));

			// filter for division and location
			var filtered = this.allblocks.Where(a => a.DivisionCode == division.DivisionCode && a.LocationId == location.Id);

			this.blocks.Clear();
			var ordered = filtered.OrderBy(f => f.BlockName);
			foreach (var o in ordered)
			{
				this.blocks.Add(o);
			}

			containers.Clear();
			// Containers with no division code are offered in every division.
			var trays = trayDefinitions.Where(a => a.DivisionCode == division.DivisionCode || a.DivisionCode == null);
			foreach (var tray in trays)
			{
				containers.Add(tray);
			}

			// Selecting the first container lets the container check in validateInput pass unless
			// the list is empty.
			this.ContainersCV.MoveCurrentToFirst();

			RaisePropertyChanged(nameof(DivisionName));
			RaisePropertyChanged(nameof(LocationName));
			RaisePropertyChanged(nameof(WorkDate));
		}

		/// <summary>
		/// First throws if the session's division code or location ID is not in the loaded lists.
		/// </summary>
		public async Task LoadSession(Yummy.Performance.ISessionStats session, IEnumerable<PerfWorkerPay> perfRecords)
		{
			await loadLists();
			await Load(session.WorkDate, divisions.First(d => d.DivisionCode == session.DivisionCode), locations.First(l => l.Id == session.LocationId));
		}

		/// <summary>
		/// Three blank lines are the starting form; ensureEmptyLines adds more as they fill.
		/// </summary>
		public void Clear()
		{
			clearPickItems();
			addWorkLine();
			addWorkLine();
			addWorkLine();
		}

		async Task loadLists()
		{
			// Lists are fetched once per instance; later sessions reuse them.
			if (divisions != null)
			{
				return;
			}

			// All seven queries start before the first await, so they run side by side and the
			// awaits below only collect results.
			var tB = blockQuery.GetAllAsync();
			var tD = divisionQuery.GetAllAsync();
			var tL = locationQuery.GetAllAsync();
			var tC = cultivarQuery.GetAllAsync();
			var tP = punQuery.GetAllAsync();
			var tT = tdefQuery.GetAllAsync();
			var tE = employeeQuery.GetAllAsync();

			var d = await tD;
			divisions = new List<Division>(d);

			var l = await tL;
			locations = new List<Location>(l);

			var c = await tC;
			cultivars = new List<Cultivar>(c);

			var emp = await tE;
			employees = new List<Yummy.Employees.EmployeeSummary>(emp);

			var t = await tT;
			trayDefinitions = new List<TrayDefinition>(t);

			var p = await tP;
			punnetTypes = new List<PunnetType>(p);

			// Unlike Load, this keeps every block, active or not.
			var all = await tB;
			this.allblocks = new List<Yummy.Agronomy.BlockDisplayVM>(
				all.Select(a => Yummy.Agronomy.BlockDisplayVM.FromBlock(a, this.cultivars)));
		}
	}
}
