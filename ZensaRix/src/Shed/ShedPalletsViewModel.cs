/*
 * Lists the pallets that have no sale in the season containing the current date, newest packed
 * first, and raises a start-build request when New pallet is pressed. The parameterless
 * constructor wires only the command, so palletQuery stays null and navigating to the page loads
 * nothing. The full constructor chains to it, then stores the query and the season start month.
 * Listeners subscribe to StartNewBuild to react to the button.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Prism.Commands;
using GalviVan.UI;
using Yummy.List;
using Yummy.Packing;
using Yummy.Types;

namespace ZensaRix.Shed
{
    /// <summary>
    /// Shed sheet listing the pallets of the season not yet on a sale; New pallet asks the shed
    /// to start a build.
    /// </summary>
    public class ShedPalletsViewModel : NavigationViewModelBase
    {
        private readonly IPalletQuery palletQuery;
        private readonly int seasonStartMonth;
        private readonly Subject<StartPalletBuildCommand> startNewBuild = new();
        private bool isLoading;

        public ShedPalletsViewModel()
        {
            // Each press pushes a fresh request to every current subscriber of StartNewBuild; with
            // no subscribers the press has no effect.
            NewPalletCommand = new DelegateCommand(() => startNewBuild.OnNext(new StartPalletBuildCommand()));
        }

        public ShedPalletsViewModel(IPalletQuery palletQuery, IPunnetTypeQuery punnetQuery, ICultivarQuery cultivarQuery,
            IFruitGradeQuery gradeQuery, int seasonStartMonth) : this()
        {
            this.palletQuery = palletQuery;
            this.seasonStartMonth = seasonStartMonth;
        }

        public ObservableCollection<Pallet> Pallets { get; } = new();
        public bool IsLoading { get => isLoading; private set { isLoading = value; OnPropertyChanged(nameof(IsLoading)); } }
        public DelegateCommand NewPalletCommand { get; }
        public IObservable<StartPalletBuildCommand> StartNewBuild => startNewBuild.AsObservable();

        public override async void OnNavigatedTo()
        {
            // A model built with the parameterless constructor has no query, so loading is skipped
            // and IsLoading is never set.
            if (palletQuery == null) return;
            IsLoading = true;
            var season = YummySeason.FromDate(DateTime.Now, seasonStartMonth);
            // The season comes from DateTime.Now and the configured start month. Only pallets with
            // a null SaleGuid are kept, ordered by PackedAt descending.
            var unsold = (await palletQuery.GetSeasonAsync(season)).Where(p => p.SaleGuid == null).OrderByDescending(p => p.PackedAt).ToList();
            // The list is cleared only after the query returns, so the old rows stay on screen
            // while it runs.
            Pallets.Clear();
            unsold.ForEach(Pallets.Add);
            IsLoading = false;
        }
    }
}
