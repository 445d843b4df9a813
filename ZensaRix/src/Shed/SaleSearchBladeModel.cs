/*
 * Holds a list of sales for a blade view. The list is filled by a free-text search or by one of
 * three date-based queries, and filtered locally as the user types. ExecuteSearchCommand and
 * RunQuery each clear the backing collection and await the query object. Each drops its results if
 * queryVersion moved on during the await. Changes of the view's current item are published to
 * SaleSelected subscribers unless selectingSwitchedOn is false. Message-stream events about
 * pallets, shipping, posting and deletion trigger delayed reloads of either one sale or the last
 * query.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using Prism.Commands;
using GalviVan.Packing;
using GalviVan.Sales;
using GalviVan.UI;
using Yummy.Packing;
using Yummy.Sales;
using Yummy.Types;

namespace ZensaRix.Shed
{
    public class SaleSearchBladeModel : NavigationViewModelBase
    {
        /// <summary>
        /// These three names fill Queries and are matched by the switch in RunQuery; any other
        /// string falls to the season start date.
        /// </summary>
        public const string QueryCurrent = "Current";
        public const string QueryWeek = "Week";
        public const string QuerySeason = "Season";

        private readonly SaleLocalQuery saleQuery;
        private readonly IMessageStream messageStream;
        private bool isSearching = false;
        private ObservableCollection<Sale> sales;
        private string searchString = "";
        private string searchMessage = "";
        private string lastQuery;
        private int cutOffDays = 7;
        private bool started = false;
        /// <summary>
        /// Each search or query increments this and keeps its own number; after the await, a
        /// mismatch means a newer load started. For example, if query A takes 1 and query B takes 2
        /// before A returns, A finds 1 != 2 and adds nothing.
        /// </summary>
        private int queryVersion = 0;
        private bool selectingSwitchedOn = true;  // don't trigger ExecuteChosen when selection is just being swapped
        private YummySeason thisSeason;

        /// <summary>
        /// Published through SaleSelected as a read-only observable, so outside code can subscribe
        /// but not push sales.
        /// </summary>
        private Subject<Sale> saleSelectedSubject = new Subject<Sale>();
        
        /// <summary>
        /// Shows three fixed sample sales and a season starting in month 1; it leaves saleQuery,
        /// messageStream, the commands and the CurrentChanged handler unset.
        /// </summary>
        public SaleSearchBladeModel()
        {
            var dummyQuery = new SaleNullQuery();  // run warning billboard

            sales = new ObservableCollection<Sale>();
            Sales = new ListCollectionView(sales);

            Queries = [QueryCurrent, QueryWeek, QuerySeason];

            // Set before the samples are added, so the message reads "0 current sales".
            SearchMessage = $"{sales.Count} current sales";
            thisSeason = YummySeason.FromDate(DateTime.Now, 1);
            sales.Add(new Sale("yummyfarm", 20293, Guid.NewGuid(), DateTimeOffset.Now, DateTimeOffset.Now, "demo-user", null,  1,  1,  null, DateTime.Today, null, null, new Pallet[0], "", DateTime.Today, DateTimeOffset.Now, null, null, null, new SaleCharge[0], null, null, null, new SalePayment[0], null));
            sales.Add(new Sale("yummyfarm", 20294, Guid.NewGuid(), DateTimeOffset.Now, DateTimeOffset.Now, "demo-user", null,  1,  1,  null, DateTime.Today, DateTimeOffset.Now, null, new Pallet[0], "", DateTime.Today, DateTimeOffset.Now, null, null, null, new SaleCharge[0], null, null, null, new SalePayment[0], null));
            sales.Add(new Sale("yummyfarm", 20295, Guid.NewGuid(), DateTimeOffset.Now, DateTimeOffset.Now, "demo-user", null,  1,  1,  null, DateTime.Today, DateTimeOffset.Now, null, new Pallet[0], "", DateTime.Today, null, null, null, null, new SaleCharge[0], null, null, null, new SalePayment[0], null));
        }

        /// <summary>
        /// Items live in sales, while filtering and the current item live on the ListCollectionView
        /// wrapped around it.
        /// </summary>
        public SaleSearchBladeModel(SaleLocalQuery saleQuery, IMessageStream messageStream, int seasonStartMonth)
        {
            this.saleQuery = saleQuery;
            this.messageStream = messageStream;

            thisSeason = YummySeason.FromDate(DateTime.Now, seasonStartMonth);

            sales = new ObservableCollection<Sale>();
            Sales = new ListCollectionView(sales);
            // A change of current item, including to none, is passed to ExecuteChosen.
            Sales.CurrentChanged += Sales_CurrentChanged;

            SearchCommand = new DelegateCommand(ExecuteSearchCommand);
            RunQueryCommand = new DelegateCommand<string>(ExecuteRunQueryCommand);
            ChooseSaleCommand = new DelegateCommand<Sale>(ExecuteChosen);

            Queries = new [] { QueryCurrent, QueryWeek, QuerySeason };

            SearchMessage = $"no results";

            // Each subscription routes to a handler that reloads after a delay.
            messageStream.Subscribe<PalletAddedToSaleEvent>(onPalletAddedToSale);
            messageStream.Subscribe<PalletRemovedFromSaleEvent>(onPalletRemovedFromSale);
            messageStream.Subscribe<SaleDeletedEvent>(onSaleDeleted);
            messageStream.Subscribe<SaleShippedEvent>(onSaleShipped);
            messageStream.Subscribe<SalePostedEvent>(onSalePosted);
        }

        public bool IsSearching
        {
            get => isSearching;
            set
            {
                isSearching = value;
                OnPropertyChanged(nameof(IsSearching));
            }
        }

        public ListCollectionView Sales
        {
            get;private set;
        }

        public string SearchString
        {
            get => searchString;
            set
            {
                // Lowercased and leading spaces trimmed, so "  PO12" becomes "po12"; trailing
                // spaces stay and take part in the substring match.
                searchString = value.ToLower().TrimStart(' ');
                // The filter is reapplied on every change of the text.
                applySearchCriteria();
            }
        }

        public string SearchMessage
        {
            get => searchMessage;
            private set
            {
                searchMessage = value;
                OnPropertyChanged(nameof(SearchMessage));
            }
        }

        public string[] Queries
        {
            get;private set;
        }

        public IObservable<Sale> SaleSelected => saleSelectedSubject.AsObservable();

        public DelegateCommand SearchCommand
        {
            get;private set;
        }

        public DelegateCommand<string> RunQueryCommand
        {
            get;private set;
        }

        public DelegateCommand<Sale> ChooseSaleCommand
        {
            get;private set;
        }


        /// <summary>
        /// Runs a search on the query object with the current text, replacing whatever is loaded.
        /// </summary>
        private async void ExecuteSearchCommand()
        {
            int version = ++queryVersion;
            IsSearching = true;
            
            // The current item is cleared before the items are removed, so subscribers get null
            // before the list empties.
            Sales.MoveCurrentTo(null);
            sales.Clear(); 
            
            // Drops the typed-text filter so the new results are not hidden by it.
            Sales.Filter = null;

            SearchMessage = $"searching...";

            // Sets the field rather than the property, so the setter does not refilter; the raised
            // change empties the bound text box.
            var ss = searchString;
            searchString = "";
            OnPropertyChanged(nameof(SearchString));

            var found = await saleQuery.SearchAsync(ss);
            if (version != queryVersion) return;
            found
                .OrderByDescending(s=>s.CreatedAt)
                .ToList()
                .ForEach(a=>{sales.Add(a);});

            // Several results leave no current item; exactly one becomes current, which
            // CurrentChanged then publishes; zero leaves nothing selected.
            if (sales.Count > 1)
            {
                Sales.MoveCurrentTo(null);
            }
            else if (Sales.Count == 1)
            {
                Sales.MoveCurrentToPosition(0);
            }
            SearchMessage = $"{sales.Count} results";

            IsSearching = false;
        }

        private async void ExecuteRunQueryCommand(string query)
        {
            await RunQuery(query);
        }

        /// <summary>
        /// The sale can be null when the view's current item is cleared, so subscribers receive
        /// null in that case.
        /// </summary>
        private void ExecuteChosen(Sale sale)
        {
            if (selectingSwitchedOn)
            {
                saleSelectedSubject.OnNext(sale);
            }
        }

        private void Sales_CurrentChanged(object? sender, EventArgs e)
        {
            Sale? sale = Sales.CurrentItem as Sale;
            ExecuteChosen(sale);
        }

        /// <summary>
        /// Numeric text matches GrowerSaleId exactly, and any text also matches substrings of
        /// PurchaseOrder or Comment. For example, "20294" shows sale 20294 and any sale whose order
        /// or comment contains "20294". Empty text shows every sale. Nothing happens while a load
        /// is running.
        /// </summary>
        private void applySearchCriteria()
        {
            if (isSearching) return;

            int? searchingSaleId;
            if (Int32.TryParse(searchString, out int val))
            {
                searchingSaleId = val;
            }
            else
            {
                searchingSaleId = null;
            }

            // Every change of the text leaves the view with no current item, which publishes null.
            Sales.MoveCurrentTo(null);
            Sales.Filter = obj =>
            {
                if (string.IsNullOrEmpty(searchString))
                {
                    return true;
                }

                Sale? sale = obj as Sale;
                if (sale is not null)
                {
                    if (searchingSaleId is not null && sale.GrowerSaleId == (int)searchingSaleId)
                    {
                        return true;
                    }

                    if (sale.PurchaseOrder is not null && sale.PurchaseOrder.Contains(searchString, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    if (sale.Comment is not null && sale.Comment.Contains(searchString, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            };

            // The view's Count reflects the filter just set, not the size of sales.
            SearchMessage = Sales.Count == 1
                                ? "1 result" : $"{Sales.Count} results";
        }

        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();

            // Only the first navigation loads the season; later visits keep the list as it is.
            if (!started)
            {
                started = true;
                ExecuteRunQueryCommand(QuerySeason);
            }
        }

        public Task Refresh()
        {
            // Before any query has finished, lastQuery is null, which the switch treats like
            // Season.
            return RunQuery(lastQuery);
        }

        public async Task RunQuery(string query)
        {
            int version = ++queryVersion;
            IsSearching = true;
            
            Sales.MoveCurrentTo(null);
            sales.Clear(); 
            
            Sales.Filter = null;

            SearchMessage = $"searching...";
            searchString = "";
            OnPropertyChanged(nameof(SearchString));

            // oneDayAgo keeps the time of day, so it is exactly 24 hours back; weekAgo is midnight
            // seven days back.
            DateTime oneDayAgo = DateTime.Now.AddDays(-1);
            DateTime weekAgo = DateTime.Today.AddDays(-7);

            // Current and Week both fetch from weekAgo; Current is narrowed after the fetch.
            DateTime actDate = query switch
            {
                QueryCurrent => weekAgo,
                QueryWeek => weekAgo,
                QuerySeason => thisSeason.StartDate,
                _ => thisSeason.StartDate
            };

            IEnumerable<Sale> these = await saleQuery.GetSinceAsync(actDate);
            if (version != queryVersion) return;
            if (query==QueryCurrent)
            {
                // && binds tighter than ||. A sale is kept if it is dated within the week and not
                // yet both posted and shipped, or if it is dated within the last 24 hours. A
                // posted and shipped sale from 3 days ago is dropped; the same sale from 12 hours
                // ago is kept.
                these = these.Where(a=>(a.DatePosted is null || a.DateShipped is null) && a.SaleDate > weekAgo || a.SaleDate >= oneDayAgo);
            }
            these
                    .OrderByDescending(s=>s.CreatedAt)
                    .ToList()
                    .ForEach(a=>
                        {
                            sales.Add(a);
                        });

            string cnt = Sales.Count == 1
                                ? "1 result" : $"{Sales.Count} results";
            // Gives messages such as "Week:5 results".
            SearchMessage = $"{query}:{cnt}";

            IsSearching = false;

            // Recorded only after a load that was not superseded, so Refresh and delayedRefresh
            // repeat the last completed query.
            lastQuery = query;
        }

        /// <summary>
        /// The loaded list is searched first, then the season from the query object. A sale found
        /// there is inserted at the top. If neither has it, the null moves the view to no current
        /// item.
        /// </summary>
        public async Task SelectThisSale(Guid saleGuid)
        {
            // first search in buffer 
            Sale? sale = sales.FirstOrDefault(a=> a.SaleGuid==saleGuid);
            if (sale is null)
            {
                //look in db
                sale = (await saleQuery.GetSeasonAsync(thisSeason)).FirstOrDefault(s=>s.SaleGuid==saleGuid);

                if (sale is not null)
                {
                    sales.Insert(0, sale);
                }
            }

            Sales.MoveCurrentTo((object)sale);
        }

        /// <summary>
        /// Pallet, shipping and posting events reload only the named sale; a deletion reloads the
        /// whole last query instead.
        /// </summary>
        private Task onPalletAddedToSale(IEnvelope<PalletAddedToSaleEvent> msg)
        {
            return delayedRefreshSale(msg.TBody.SaleGuid);
        }

        private Task onPalletRemovedFromSale(IEnvelope<PalletRemovedFromSaleEvent> msg)
        {
            return delayedRefreshSale(msg.TBody.SaleGuid);
        }

        private Task onSaleDeleted(IEnvelope<SaleDeletedEvent> msg)
        {
            return delayedRefresh();
        }

        private Task onSaleShipped(IEnvelope<SaleShippedEvent> msg)
        {
            return delayedRefreshSale(msg.TBody.SaleGuid);
        }

        private Task onSalePosted(IEnvelope<SalePostedEvent> msg)
        {
            return delayedRefreshSale(msg.TBody.SaleGuid);
        }

        private async Task delayedRefresh()
        {
            // Waits half a second, then repeats the last completed query from scratch.
            await Task.Delay(500);

            await RunQuery(lastQuery);
        }

        // only works for 'web' selection to replace sale in current collection
        // otherwise tries to reference an older sale instance than dataModel has selected > corrupts
        // sales CollectionView  because BladeCoordinator works that sale instance
        // and UI now suddenly believes it is a sale within current selection
        private async Task delayedRefreshSale(Guid saleGuid)
        {
            await Task.Delay(1000);  // just to allow dust to settle
            // Only sales in this season can be found; for any other sale the method returns
            // without changing the list.
            IEnumerable<Sale> freshSales = await saleQuery.GetSeasonAsync(thisSeason);
            Sale? sale = freshSales.Where(a=>a.SaleGuid==saleGuid).FirstOrDefault();
            if (sale is null)
            {
                return;  // in difficulties
            }

            // A sale that is not already loaded is left out rather than added.
            Sale? oldSale = sales.FirstOrDefault(e=>e.SaleGuid==sale.SaleGuid);
            if (oldSale is not null)
            {
                int index = sales.IndexOf(oldSale);
                object? currOne = Sales.CurrentItem;
                // Publishing is off during the swap, so removing and reinserting do not push
                // intermediate selection changes to subscribers.
                selectingSwitchedOn = false;
                // Removing and inserting at the same index keeps the sale's position in the list.
                sales.RemoveAt(index);
                sales.Insert(index, sale);
                // Restores the item captured before the swap; if that was the replaced sale, its
                // fresh instance becomes current so the selection is kept.
                Sales.MoveCurrentTo(ReferenceEquals(currOne, oldSale) ? sale : currOne);
                // Turned back on only after the current item is restored, so the restore itself is
                // not published.
                selectingSwitchedOn = true;
            }
        }
    }
}
