/*
 * Lists the sales in the season containing the current date that have no ship date, newest created
 * first, and raises an open-sale request when New sale is pressed. The parameterless constructor
 * wires only the command, so saleQuery is null and navigation loads nothing. The full constructor
 * also stores the query and the organisation, whose SeasonStartMonth sets the season. Listeners
 * react to the button through StartOpenSale.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Prism.Commands;
using GalviVan.UI;
using Yummy.Central;
using Yummy.Sales;
using Yummy.Types;

namespace ZensaRix.Shed
{
    /// <summary>
    /// Shed summary sheet listing the season's sales not yet shipped; New sale asks the shed to
    /// start opening one.
    /// </summary>
    public class ShedSalesViewModel : NavigationViewModelBase
    {
        private readonly ISaleQuery saleQuery;
        private readonly Organisation organisation;
        private readonly Subject<StartOpenSaleCommand> startOpenSale = new();
        private bool isLoading;

        public ShedSalesViewModel()
        {
            NewSaleCommand = new DelegateCommand(() => startOpenSale.OnNext(new StartOpenSaleCommand()));
        }

        public ShedSalesViewModel(ISaleQuery saleQuery, Organisation organisation) : this()
        {
            this.saleQuery = saleQuery;
            this.organisation = organisation;
        }

        public ObservableCollection<Sale> Sales { get; } = new();
        public bool IsLoading { get => isLoading; private set { isLoading = value; OnPropertyChanged(nameof(IsLoading)); } }
        public DelegateCommand NewSaleCommand { get; }
        public IObservable<StartOpenSaleCommand> StartOpenSale => startOpenSale.AsObservable();

        public override async void OnNavigatedTo()
        {
            // Without a query, which is the case for the parameterless constructor, nothing loads
            // and organisation is never read.
            if (saleQuery == null) return;
            IsLoading = true;
            var season = YummySeason.FromDate(DateTime.Now, organisation.SeasonStartMonth);
            // A sale counts as open while DateShipped is null. CreatedAt descending puts the
            // newest sale at the top.
            var open = (await saleQuery.GetSeasonAsync(season)).Where(s => s.DateShipped == null).OrderByDescending(s => s.CreatedAt).ToList();
            // The list is cleared only once the query has finished, so the old rows show until
            // then.
            Sales.Clear();
            open.ForEach(Sales.Add);
            IsLoading = false;
        }
    }
}
