using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using GalviVan.UI;

namespace ZensaRix.Performance
{
    /// <summary>
    /// The Performance screen: a tab host over the performance pages with one work date. The page
    /// shown is told it was navigated to and, where it loads by date, is run for the date; a new
    /// date reruns the page shown.
    /// </summary>
    public class PerformanceOverViewModel : NavigationViewModelBase
    {
        private readonly ObservableCollection<INavigationAware> pages;
        private INavigationAware currentPage;
        private DateTime workDate = DateTime.Today;

        public PerformanceOverViewModel(List<INavigationAware> pages)
        {
            Title = "Performance";
            this.pages = new ObservableCollection<INavigationAware>(pages);
            PagesCV = new ListCollectionView(this.pages);
            PagesCV.CurrentChanged += (s, e) => Show(PagesCV.CurrentItem as INavigationAware);
            PreviousDayCommand = new DelegateCommand(() => WorkDate = WorkDate.AddDays(-1));
            NextDayCommand = new DelegateCommand(() => WorkDate = WorkDate.AddDays(1));
        }

        public ListCollectionView PagesCV { get; }
        public DelegateCommand PreviousDayCommand { get; }
        public DelegateCommand NextDayCommand { get; }

        public DateTime WorkDate
        {
            get => workDate;
            set { workDate = value.Date; OnPropertyChanged(nameof(WorkDate)); (currentPage as ILoadByDate)?.RunQuery(workDate); }
        }

        private void Show(INavigationAware page)
        {
            if (!ReferenceEquals(currentPage, page)) currentPage?.OnNavigatedFrom();
            currentPage = page;
            if (page == null) return;
            page.OnNavigatedTo();
            (page as ILoadByDate)?.RunQuery(workDate);
        }

        public override void OnNavigatedTo() => Show(currentPage ?? PagesCV.CurrentItem as INavigationAware);

        public override void OnNavigatedFrom() => currentPage?.OnNavigatedFrom();
    }
}
