/*
 * Lists pallets for a search blade. Each quick query reads the whole season through the pallet
 * query and filters it in memory; a number search calls SearchAsync instead. The list is a
 * ListCollectionView over a private collection. Its current-item changes are published as
 * selections except while publishSelection is off, which Fill and ChooseThisPallet use to move the
 * current item without publishing. Sale and delete events reload the last quick query after a
 * short delay.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Data;
using Prism.Commands;
using GalviVan.UI;
using Yummy.Packing;
using Yummy.Sales;
using Yummy.Types;

namespace ZensaRix.Shed
{
    /// <summary>
    /// Search blade listing pallets for a quick query (today, this week, unsold, season) or a
    /// number search. Selecting a pallet publishes PalletSelected, choosing it PalletChosen, and
    /// adding it (to the sale open in the shed) PalletAdded; null means nothing.
    /// </summary>
    public class PalletSearchBladeModel : NavigationViewModelBase
    {
        public const string QueryToday = "Today";
        public const string QueryWeek = "Week";
        public const string QueryUnsold = "Unsold";
        public const string QuerySeason = "Season";

        private readonly IPalletQuery palletQuery;
        private readonly ObservableCollection<Pallet> pallets = new();
        private readonly Subject<Pallet> selectedSubject = new();
        private readonly Subject<Pallet> chosenSubject = new();
        private readonly Subject<Pallet> addedSubject = new();
        private readonly YummySeason thisSeason;
        private bool isSearching;
        private bool started;
        private bool publishSelection = true;
        private string searchString = "";
        private string searchMessage = "";
        private string lastQuery = QueryToday;

        /// <summary>
        /// Builds only the list view and the query names; the service, season and commands stay
        /// unset.
        /// </summary>
        public PalletSearchBladeModel()
        {
            Pallets = new ListCollectionView(pallets);
            Queries = [QueryToday, QueryWeek, QueryUnsold, QuerySeason];
        }

        public PalletSearchBladeModel(IPalletQuery palletQuery, IMessageStream messageStream, int seasonStartMonth) : this()
        {
            this.palletQuery = palletQuery;
            // The season is computed once here, from the time of construction.
            thisSeason = YummySeason.FromDate(DateTime.Now, seasonStartMonth);
            // CurrentItem as Pallet is null when nothing is current, so moving to no item
            // publishes null.
            Pallets.CurrentChanged += (s, e) => { if (publishSelection) selectedSubject.OnNext(Pallets.CurrentItem as Pallet); };
            SearchCommand = new DelegateCommand(ExecuteSearch);
            RunQueryCommand = new DelegateCommand<string>(async q => await RunQuery(q, false));
            ChoosePalletCommand = new DelegateCommand<Pallet>(p => chosenSubject.OnNext(p));
            AddPalletCommand = new DelegateCommand<Pallet>(p => addedSubject.OnNext(p));

            // Each of these events schedules its own reload, so three events close together give
            // three reloads.
            messageStream.Subscribe<PalletAddedToSaleEvent>(_ => delayedRefresh());
            messageStream.Subscribe<PalletRemovedFromSaleEvent>(_ => delayedRefresh());
            messageStream.Subscribe<PalletDeletedEvent>(_ => delayedRefresh());
        }

        public ListCollectionView Pallets { get; }
        public string[] Queries { get; }

        public bool IsSearching { get => isSearching; private set { isSearching = value; OnPropertyChanged(nameof(IsSearching)); } }
        /// <summary>
        /// A null input is stored as "", so SearchAsync receives the empty string rather than null.
        /// </summary>
        public string SearchString { get => searchString; set { searchString = value ?? ""; OnPropertyChanged(nameof(SearchString)); } }
        public string SearchMessage { get => searchMessage; private set { searchMessage = value; OnPropertyChanged(nameof(SearchMessage)); } }

        public DelegateCommand SearchCommand { get; }
        public DelegateCommand<string> RunQueryCommand { get; }
        public DelegateCommand<Pallet> ChoosePalletCommand { get; }
        public DelegateCommand<Pallet> AddPalletCommand { get; }

        public IObservable<Pallet> PalletSelected => selectedSubject.AsObservable();
        public IObservable<Pallet> PalletChosen => chosenSubject.AsObservable();
        public IObservable<Pallet> PalletAdded => addedSubject.AsObservable();

        public override async void OnNavigatedTo()
        {
            // The first navigation runs the Today query once; later navigations keep the list as
            // it is.
            if (started) return;
            started = true;
            await RunQuery(QueryToday, false);
        }

        /// <summary>
        /// Reruns the last quick query without selecting; a number search does not change
        /// lastQuery.
        /// </summary>
        public Task Refresh() => RunQuery(lastQuery, false);

        // Reloads the last query once the event has reached the local store, so the listed pallets
        // carry their current sale.
        private async Task delayedRefresh()
        {
            // Events that arrive before the first navigation are ignored.
            if (!started) return;
            await Task.Delay(500);
            await Refresh();
        }

        /// <summary>Fills the list from the query; with select the first pallet becomes current.</summary>
        public async Task RunQuery(string query, bool select)
        {
            IsSearching = true;
            SearchMessage = "searching...";
            // With query "Week" on a Wednesday, pallets packed from midnight of the previous
            // Wednesday onward remain. "Season", or any name not matched below, keeps the whole
            // season.
            IEnumerable<Pallet> these = await palletQuery.GetSeasonAsync(thisSeason);
            these = query switch
            {
                QueryToday => these.Where(p => p.PackedAt >= DateTime.Today),
                QueryWeek => these.Where(p => p.PackedAt >= DateTime.Today.AddDays(-7)),
                QueryUnsold => these.Where(p => p.SaleGuid == null),
                _ => these
            };
            Fill(these, select);
            // Gives a message such as "Unsold:12 results".
            SearchMessage = $"{query}:{pallets.Count} results";
            lastQuery = query;
            IsSearching = false;
        }

        private async void ExecuteSearch()
        {
            IsSearching = true;
            Fill(await palletQuery.SearchAsync(searchString), pallets.Count == 1);
            SearchMessage = $"{pallets.Count} results";
            IsSearching = false;
        }

        private void Fill(IEnumerable<Pallet> these, bool select)
        {
            // Selection publishing is off while the list is cleared and refilled, so the
            // intermediate null and the changes along the way are not published.
            publishSelection = false;
            Pallets.MoveCurrentTo(null);
            pallets.Clear();
            // Newest packed pallets come first.
            foreach (var p in these.OrderByDescending(p => p.PackedAt)) pallets.Add(p);
            publishSelection = true;
            // Moving to position 0 after publishing is back on publishes the first pallet. Without
            // select, nothing is current and nothing is published.
            if (select && pallets.Count > 0) Pallets.MoveCurrentToPosition(0);
        }

        /// <summary>Makes the listed pallet with this guid current and publishes it as chosen.</summary>
        public void ChooseThisPallet(Guid palletGuid)
        {
            // If the guid is not listed, pallet is null, so the current item is cleared and null
            // is published as chosen.
            var pallet = pallets.FirstOrDefault(p => p.PalletGuid == palletGuid);
            publishSelection = false;
            Pallets.MoveCurrentTo(pallet);
            publishSelection = true;
            // Only the choice is published here; the move to this pallet is not published as a
            // selection.
            chosenSubject.OnNext(pallet);
        }
    }
}
