/*
 * Code-behind for the financial overview control, plus an ordering comparer for payroll reports.
 * On load it subscribes to the view model's PropertyChanged. When ListsLoaded turns true, it
 * clears both list selections and re-adds the view model's selected divisions and locations from
 * code, rather than through a binding. The two clear buttons empty their list's selection
 * directly.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

using Yummy.Types;
using Yummy.Payroll;

namespace ZensaRix.Financial
{
    /// <summary>
    /// Interaction logic for FinancialOverView.xaml
    /// </summary>
    public partial class FinancialOverView : UserControl
    {
        public FinancialOverView()
        {
            InitializeComponent();

            Loaded += FinancialOverView_Loaded;
        }

        private void FinancialOverView_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext must already be a FinancialOverViewModel when the control loads.
            // Otherwise vm is null and the subscription throws.
            var vm = DataContext as FinancialOverViewModel;
            vm.PropertyChanged += Vm_PropertyChanged;
        }

        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ListsLoaded")
            {
                var vm = DataContext as FinancialOverViewModel;
                if (vm != null)
                {
                    // Only the change to true is acted on. A false ListsLoaded leaves the current
                    // selection as it is.
                    if (!vm.ListsLoaded) return;
                    // clear selection
                    divList.SelectedItems.Clear();
                    locList.SelectedItems.Clear();
                    // work around Prism's bi-directional databinding of the selection
                    foreach (var div in vm.selectedDivisions)
                    {
                        var d = vm.Divisions.FirstOrDefault(a => a == div);
                        divList.SelectedItems.Add(d);
                    }
                    foreach (var loc in vm.selectedLocations)
                    {
                        // Divisions are matched by equality, but locations are matched by Id. A
                        // saved location object with the same Id therefore selects the list's own
                        // instance.
                        var l = vm.Locations.FirstOrDefault(a => a.Id == loc.Id);
                        locList.SelectedItems.Add(l);
                    }
                }
            }
        }

        private void btnDivClear_Click(object sender, RoutedEventArgs e)
        {
            divList.SelectedItems.Clear();
        }

        private void btnLocClear_Click(object sender, RoutedEventArgs e)
        {
            locList.SelectedItems.Clear();
        }
    }

    class ContractorReportsComparer : IComparer
    {

        /// <summary>
        /// Orders payroll reports by ascending ContractorId. Equal ids return 0.
        /// </summary>
        public int Compare(object x, object y)
        {
            // Only x is type-checked, so any x that is not an IBusinessPayrollReport throws. For
            // example, ids 3 and 7 give -1, and 7 and 3 give 1.
            IBusinessPayrollReport vX = x as IBusinessPayrollReport;
            if (vX != null)
            {
                if ((vX).ContractorId < ((y as IBusinessPayrollReport).ContractorId))
                    return -1;
                else if ((vX).ContractorId == ((y as IBusinessPayrollReport).ContractorId))
                    return 0;
                else
                    return 1;

            }
            else
                throw new System.Exception("You are using this comparer for the type it was not meant to be used with");
        }
    }

}
