using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using GalviVan.UI;

namespace ZensaRix.Payroll
{
    /// <summary>
    /// Hosts the payroll pages as tabs. The current page is navigated to while this screen is shown,
    /// and navigated from when another page or screen is chosen.
    /// </summary>
    public class PayrollViewModel : NavigationViewModelBase
    {
        private readonly ObservableCollection<INavigationAware> pages;
        private bool isActive;

        public PayrollViewModel(List<INavigationAware> pages)
        {
            Title = "Payroll";
            this.pages = new ObservableCollection<INavigationAware>(pages);
            PagesCV = new ListCollectionView(this.pages);
            PagesCV.CurrentChanging += (s, e) => { if (isActive) (PagesCV.CurrentItem as INavigationAware)?.OnNavigatedFrom(); };
            PagesCV.CurrentChanged += (s, e) => { if (isActive) (PagesCV.CurrentItem as INavigationAware)?.OnNavigatedTo(); };
        }

        public ObservableCollection<INavigationAware> Pages => pages;
        public ListCollectionView PagesCV { get; }

        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            isActive = true;
            (PagesCV.CurrentItem as INavigationAware)?.OnNavigatedTo();
        }

        public override void OnNavigatedFrom()
        {
            base.OnNavigatedFrom();
            isActive = false;
            (PagesCV.CurrentItem as INavigationAware)?.OnNavigatedFrom();
        }
    }
}
