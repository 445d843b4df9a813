/*
 * Home-screen view model that holds a set of home widgets (empty when built without any) and a
 * CompanyStatus text. It re-announces CompanyStatus each time the view is navigated to, so bound
 * views refresh it.
 */
using System.Collections.Generic;
using Microsoft.VisualBasic;
using GalviVan;
using GalviVan.UI;
using Yummy.WpfShell.Home.Widgets;

namespace Yummy.WpfShell.Home
{
    public class HomeViewModel : NavigationViewModelBase
    {
        readonly IEnumerable<IHomeWidget> widgets;
        public HomeViewModel()
        {
            widgets = new List<IHomeWidget>();
            CompanyStatus = "";
        }
        public HomeViewModel(IEnumerable<IHomeWidget> widgets)
        {
            this.widgets = widgets;
            CompanyStatus = "";
        }
        public string CompanyStatus { get; private set; }

        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            // Raised after the base navigation logic so bindings re-read CompanyStatus on every
            // visit, even though its value has not changed.
            OnPropertyChanged("CompanyStatus");
        }

    }
}
