/*
 * Shows the fields of one season with the kilograms picked and rubbish weighed on each, for one
 * site or all sites. runQuery is the one load path, used by navigation, LoadCommand and the two
 * season-step commands. It loads the sites only once, then cultivars, production totals and fields
 * for Season. Fields is a sorted, filtered view over the private list, and the current item of the
 * Locations view drives both the filter and the site choice saved in config. IsWorking stops
 * overlapping loads and disables the three commands while one runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using Prism.Commands;
using GalviVan.UI;
using Yummy.Agronomy;
using Yummy.App;
using Yummy.List;
using Yummy.Types;
using ZensaRix.Season.ViewModel;

namespace ZensaRix.Agronomy
{
    /// <summary>
    /// Agronomy screen: the fields of a season with what each has yielded so far, for one site or
    /// all of them, ordered by site, division and name. The chosen site is kept in the local config.
    /// </summary>
    public class AgronomyOverViewModel : NavigationViewModelBase
    {
        private readonly IFieldQuery fieldQuery;
        private readonly ILocationQuery locationQuery;
        private readonly IProductionQuery productionQuery;
        private readonly IAppConfig config;
        private readonly FarmAppSettings farmApp;
        private readonly ICultivarQuery cultivarQuery;
        /// <summary>
        /// Backing list for the Fields view; each runQuery empties and refills it.
        /// </summary>
        private readonly ObservableCollection<FieldEditViewModel> fields = new ObservableCollection<FieldEditViewModel>();
        private readonly ObservableCollection<Location> locations = new ObservableCollection<Location>();

        public AgronomyOverViewModel(IFieldQuery fieldQuery, ILocationQuery locationQuery, IProductionQuery productionQuery,
                                     int seasonStartMonth, IAppConfig config, FarmAppSettings farmApp,
                                     ICultivarQuery cultivarQuery, IDivisionQuery divisionQuery)
        {
            Title = "Agronomy";
            this.fieldQuery = fieldQuery;
            this.locationQuery = locationQuery;
            this.productionQuery = productionQuery;
            this.config = config;
            this.farmApp = farmApp;
            this.cultivarQuery = cultivarQuery;
            // Starts on the season that contains today, with seasons beginning in
            // seasonStartMonth.
            Season = YummySeason.FromDate(DateTime.Today, seasonStartMonth);
            Locations = new ListCollectionView(locations);
            // Ordering is handed entirely to FieldComparer through CustomSort.
            Fields = new ListCollectionView(fields) { CustomSort = new FieldComparer() };
            // When no Location is current (position -1), every field passes; otherwise only fields
            // whose Location has that Id pass, so fields with no matching site are hidden.
            Fields.Filter = f => Locations.CurrentItem is not Location l || (f as FieldEditViewModel)?.Location?.Id == l.Id;
            // Each site change is saved (or the key is deleted when none is current) and the
            // filter is re-run. This includes the MoveCurrentTo made while restoring the saved
            // choice.
            Locations.CurrentChanged += (s, e) => { savePreference((Locations.CurrentItem as Location)?.Id); Fields.Refresh(); };
            LoadCommand = new DelegateCommand(runQuery, () => !IsWorking);
            // Season is changed before runQuery, so the load uses the new season. While IsWorking
            // is set, these commands cannot run.
            PreviousSeasonCommand = new DelegateCommand(() => { Season = Season.GetLastSeason(); runQuery(); }, () => !IsWorking);
            NextSeasonCommand = new DelegateCommand(() => { Season = Season.GetNextSeason(); runQuery(); }, () => !IsWorking);
        }

        public ListCollectionView Fields { get; }
        public ListCollectionView Locations { get; }
        public DelegateCommand LoadCommand { get; }
        public DelegateCommand PreviousSeasonCommand { get; }
        public DelegateCommand NextSeasonCommand { get; }

        private YummySeason season;
        public YummySeason Season { get => season; private set { season = value; RaisePropertyChanged(); } }

        private bool isWorking;
        public bool IsWorking
        {
            get => isWorking;
            private set
            {
                isWorking = value;
                RaisePropertyChanged();
                // Makes bound buttons re-check CanExecute, so they grey out during a load and come
                // back afterwards.
                LoadCommand.RaiseCanExecuteChanged();
                PreviousSeasonCommand.RaiseCanExecuteChanged();
                NextSeasonCommand.RaiseCanExecuteChanged();
            }
        }

        private string message;
        public string Message { get => message; set { message = value; RaisePropertyChanged(); } }

        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            runQuery();
        }

        /// <summary>
        /// This is async void, so every failure must be caught inside. The IsWorking check drops a
        /// call that arrives while a load is still running.
        /// </summary>
        private async void runQuery()
        {
            if (IsWorking)
                return;
            IsWorking = true;
            // Cleared before the first await, so the list is empty while loading and stays empty
            // if the load fails.
            fields.Clear();
            try
            {
                // Sites load only on the first run; later runs keep the list and whatever site is
                // current.
                if (locations.Count == 0)
                {
                    foreach (var l in (await locationQuery.GetAllAsync()).OrderBy(l => l.LocationName))
                        locations.Add(l);
                    var saved = readPreference();
                    var current = locations.FirstOrDefault(l => l.Id == saved);
                    // If the saved id is missing or no longer matches a site, position -1 selects
                    // "all sites".
                    if (current != null) Locations.MoveCurrentTo(current); else Locations.MoveCurrentToPosition(-1);
                }
                // Keyed by CultivarGuid; a repeated guid makes ToDictionary throw, which ends in
                // the catch below.
                var cultivars = (await cultivarQuery.GetAllAsync()).ToDictionary(c => c.CultivarGuid);
                // Totals per field number. For example, two rows for field 7 with weights 120 and
                // 80 and rubbish 5 and 3 give (kgs: 200, rubbish: 8).
                var production = (await productionQuery.GetFieldProductionAsync(Season))
                                    .GroupBy(p => p.FieldNumber)
                                    .ToDictionary(g => g.Key, g => (kgs: g.Sum(p => p.Weight), rubbish: g.Sum(p => p.RubbishWeight)));
                foreach (var f in await fieldQuery.GetFieldsAsync(Season))
                {
                    // A field with no production rows gets the default tuple, so it shows 0 kg and
                    // 0 rubbish.
                    var p = production.GetValueOrDefault(f.FieldNumber);
                    // The site is null when f.Location matches no loaded site. The cultivar is
                    // null when the field has none or its id is not among the cultivars.
                    fields.Add(new FieldEditViewModel(f, locations.FirstOrDefault(l => l.Id == f.Location),
                                                      f.CultivarId.HasValue ? cultivars.GetValueOrDefault(f.CultivarId.Value) : null,
                                                      p.kgs, p.rubbish));
                }
                // Tonnes are the kilogram total divided by 1000 and shown with one decimal. For
                // example, 12,345 kg shows as 12.3 t.
                Message = $"{fields.Count} fields in {Season}, {fields.Sum(f => f.PickedKgs) / 1000:N1} t picked";
            }
            catch (Exception ex)
            {
                // Logger may be null; the error text is shown in Message either way.
                farmApp.Logger?.Log(ex.Message, Yummy.Logging.Category.Exception);
                Message = ex.Message;
            }
            // Reached after success and after a caught failure alike, so the commands are always
            // re-enabled.
            IsWorking = false;
        }

        /// <summary>
        /// The org code is part of the key, so each org keeps its own site choice.
        /// </summary>
        private int? readPreference() => config.GetInt32("agronomySelectedLocation" + farmApp.Org.Code);

        private void savePreference(int? locationId)
        {
            if (locationId.HasValue) config.Set("agronomySelectedLocation" + farmApp.Org.Code, locationId.Value);
            else config.Delete("agronomySelectedLocation" + farmApp.Org.Code);
        }
    }
}
