using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Data;
using GalviVan.Employees;
using GalviVan.UI;
using Yummy.App;
using Yummy.Employees;
using Yummy.Logging;
using Yummy.Types;

namespace ZensaRix.People
{
    /// <summary>
    /// The dongas (worker accommodation) tab of the people screen: who lives where, and the dongas
    /// themselves, as two sub-pages. Loading the tab loads the sub-page shown.
    /// </summary>
    public class DongasPageViewModel : NavigationViewModelBase, IPeoplePage
    {
        public DongasPageViewModel(IMessageStream messageStream, IEmployeeClient employeeQuery, DongasWebQuery dongasQuery,
                                   ILoggerFacade logger, IAppConfig config, FarmAppSettings farmApp)
        {
            Title = "Dongas";
            Occupancy = new DongasOccupancyViewModel(messageStream, employeeQuery, dongasQuery);
            Management = new DongasManagementViewModel(messageStream, dongasQuery, employeeQuery);
            SubPages = new ListCollectionView(new List<NavigationViewModelBase> { Occupancy, Management });
            SubPages.CurrentChanging += (s, e) => (SubPages.CurrentItem as INavigationAware)?.OnNavigatedFrom();
            SubPages.CurrentChanged += async (s, e) => await LoadAsync();
        }

        public DongasOccupancyViewModel Occupancy { get; }
        public DongasManagementViewModel Management { get; }
        public ListCollectionView SubPages { get; }

        public async Task LoadAsync()
        {
            if (SubPages.CurrentItem == Occupancy)
                await Occupancy.LoadAsync();
            else if (SubPages.CurrentItem == Management)
                Management.LoadAsync();
        }

        public override void OnNavigatedFrom()
        {
            base.OnNavigatedFrom();
            (SubPages.CurrentItem as INavigationAware)?.OnNavigatedFrom();
        }
    }
}
