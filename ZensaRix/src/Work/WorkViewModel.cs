/*
 * Hosts a set of navigable pages in PagesCV and passes navigation on to the current page. Nothing
 * is passed on until the host has itself been navigated to once. After that, changing the current
 * page notifies the new page, and with the injected constructor also the old one, while the host's
 * own OnNavigatedTo and OnNavigatedFrom go through to the current page.
 */
using GalviVan.UI;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using ZensaRix.Work.Timesheet;
using ZensaRix.Work.PunnetIssue;

namespace ZensaRix.Work
{
	public class WorkViewModel : NavigationViewModelBase
	{
        private readonly TimesheetViewModel timesheetVM;
        private readonly PackingPunnetIssueViewModel packingPunnetIssueVM;
        private readonly CustomPieceworkBatchEditVM customPiecemealVM;

        private readonly ObservableCollection<INavigationAware> pages;

        public ObservableCollection<INavigationAware> Pages { get { return pages; } }
        public ListCollectionView PagesCV { get; private set; }

        private DateTime workDate;

        private bool isLoading;
        private bool hasBegun;

		/// <summary>
		/// Builds its two pages itself. Unlike the other constructor it does not handle
		/// CurrentChanging, so the page being left gets no OnNavigatedFrom.
		/// </summary>
		public WorkViewModel()
		{
            timesheetVM = new TimesheetViewModel();

            packingPunnetIssueVM = new PackingPunnetIssueViewModel();
            
            workDate = DateTime.Today;

            pages = new ObservableCollection<INavigationAware>();
            pages.Add(timesheetVM);
            pages.Add(packingPunnetIssueVM);
            PagesCV = new ListCollectionView(pages);
            PagesCV.CurrentChanged += PagesCV_CurrentChanged;
        }

        public WorkViewModel(IEnumerable<INavigationAware> pages)
        {
            workDate = DateTime.Today;
            this.pages = new ObservableCollection<INavigationAware>(pages);
            this.PagesCV = new ListCollectionView(this.pages);
            // CurrentChanging fires before the switch, so CurrentItem is still the page being
            // left.
            this.PagesCV.CurrentChanging += (s, e) => { if (hasBegun) (PagesCV.CurrentItem as INavigationAware)?.OnNavigatedFrom(); };
            this.PagesCV.CurrentChanged += PagesCV_CurrentChanged;
            isLoading = false;
            hasBegun = false;
        }

        private void PagesCV_CurrentChanged(object? sender, EventArgs e)
        {
            // Runs after the switch; before the first visit the change is ignored.
            var navAware = PagesCV.CurrentItem as INavigationAware;
            if (hasBegun)
            {
                navAware!.OnNavigatedTo();
            }
        }

        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();

            var navAware = PagesCV.CurrentItem as INavigationAware;
            if (!hasBegun)
            {
                // hasBegun is set first so that MoveCurrentToFirst raises CurrentChanged with
                // forwarding already on, and the first page gets OnNavigatedTo from that handler.
                hasBegun = true;
                if (navAware == null)
                {
                    PagesCV.MoveCurrentToFirst();
                }
                else
                {
                    navAware.OnNavigatedTo();
                }
            }
            else
            {
                if (navAware != null)
                {
                    navAware.OnNavigatedTo();
                }
            }
        }

        /// <summary>
        /// Tells the current page it is being left, if there is one.
        /// </summary>
        public override void OnNavigatedFrom()
        {
            base.OnNavigatedFrom();
            (PagesCV.CurrentItem as INavigationAware)?.OnNavigatedFrom();
        }
	}
}
