/*
 * Shows a set of people pages as tabs through a ListCollectionView. Changing the current tab first
 * calls OnNavigatedFrom on the page being left, then loads the new one; LoadCommand reloads the
 * current tab. An isLoading flag, raised around each load, disables LoadCommand while a load runs.
 * Leaving the whole view notifies every page.
 */
using Prism.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Data;
using GalviVan.UI;

namespace ZensaRix.People
{   
    public class PeopleViewModel : NavigationViewModelBase
    {
        public DelegateCommand LoadCommand { get; private set; }

        /// <summary>
        /// Builds an empty page list and view without creating LoadCommand or hooking the
        /// tab-change handlers.
        /// </summary>
        public PeopleViewModel()
        {
            pages = new ObservableCollection<IPeoplePage>();
            PagesCV = new ListCollectionView(pages);
        }

        private readonly ObservableCollection<IPeoplePage> pages;

        /// <summary>
        /// The pages are copied into a new collection, so tab order follows the order of the
        /// enumerable.
        /// </summary>
        public PeopleViewModel(IEnumerable<IPeoplePage> pages)
        {
            LoadCommand = new DelegateCommand(ExecuteLoad, CanExecuteLoad);
            this.pages = new ObservableCollection<IPeoplePage>(pages);
            PagesCV = new ListCollectionView(this.pages);
            PagesCV.CurrentChanged += PagesCV_CurrentChanged;
            PagesCV.CurrentChanging += PagesCV_CurrentChanging;
            isLoading = false;
        }

        /// <summary>
        /// CurrentChanging fires before the selection moves, so CurrentItem is still the page being
        /// left.
        /// </summary>
        private void PagesCV_CurrentChanging(object sender, System.EventArgs e)
        {
            var sheet = PagesCV.CurrentItem as IPeoplePage;
            sheet?.OnNavigatedFrom();
        }

        private void PagesCV_CurrentChanged(object sender, System.EventArgs e)
        {
            var sheet = PagesCV.CurrentItem as IPeoplePage;
            if (sheet is null)
                return;
            System.Console.WriteLine("changed people tab to: " + sheet.Title);
            // The load is started but not awaited; it finishes after the handler returns.
            RunQueryOnSingleSheet(sheet);
        }

        public ObservableCollection<IPeoplePage> Pages
        {
            get { return pages; }
        }

        public ListCollectionView PagesCV { get; private set; }

        /// <summary>
        /// async void because a DelegateCommand action returns nothing.
        /// </summary>
        private async void ExecuteLoad()
        {
            var sheet = PagesCV.CurrentItem as IPeoplePage;
            if (sheet is null)
                return;
            System.Console.WriteLine("changed setup tab to: " + sheet.Title);
            await RunQueryOnSingleSheet(sheet);
        }

        private bool CanExecuteLoad()
        {
            return !isLoading;
        }

        public async Task RunQuery()
        {
            isLoading = true;
            raise();

            isLoading = false;
            raise();
        }

        public async Task RunQueryOnSingleSheet(IPeoplePage sheet)
        {
            // isLoading brackets the load, and is cleared even when the load throws. raise
            // refreshes LoadCommand's enabled state on both sides.
            isLoading = true;
            raise();

            try
            {
                await sheet.LoadAsync();
            }
            finally
            {
                isLoading = false;
                raise();
            }
        }

        bool isLoading;

        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            // Selects the first tab only when none is current, which triggers its load through
            // CurrentChanged. An earlier selection (the view starts on the first tab) is kept and
            // loaded again.
            if (PagesCV.CurrentItem is null)
                PagesCV.MoveCurrentToFirst();
            else
                _ = RunQueryOnSingleSheet((IPeoplePage)PagesCV.CurrentItem);
        }

        public override void OnNavigatedFrom()
        {
            base.OnNavigatedFrom();
            // Every page is notified, not only the current one.
            foreach (var page in pages)
                page.OnNavigatedFrom();
        }

        private void raise()
        {
            LoadCommand.RaiseCanExecuteChanged();
        }
    }
}
