/*
 * Code-behind for the payroll home page; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ZensaRix.Payroll
{
    public partial class PayrollHomePageView : UserControl
    {
        public PayrollHomePageView()
        {
            InitializeComponent();
        }
    }
}
