using System.Collections.Generic;
using System.Linq;
using GalviVan.UI;

namespace ZensaRix.Setup
{
    /// <summary>
    /// The Setup screen: a tab host over the setup pages. Opening a page loads it afresh and tells
    /// the page it was navigated to; the page left is told it was navigated from.
    /// </summary>
    public class SetupViewModel : NavigationViewModelBase
    {
        private ISetupPage currentPage;

        public SetupViewModel(List<ISetupPage> pages)
        {
            Pages = pages;
            Title = "Setup";
        }

        public List<ISetupPage> Pages { get; }

        public ISetupPage CurrentPage
        {
            get => currentPage;
            set
            {
                if (ReferenceEquals(currentPage, value)) return;
                (currentPage as INavigationAware)?.OnNavigatedFrom();
                currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
                if (currentPage == null) return;
                (currentPage as INavigationAware)?.OnNavigatedTo();
                _ = currentPage.LoadAsync();
            }
        }

        public override void OnNavigatedTo()
        {
            if (currentPage == null) CurrentPage = Pages.FirstOrDefault();
            else { (currentPage as INavigationAware)?.OnNavigatedTo(); _ = currentPage.LoadAsync(); }
        }

        public override void OnNavigatedFrom() => (currentPage as INavigationAware)?.OnNavigatedFrom();
    }
}
