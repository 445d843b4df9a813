/*
 * Code-behind of the payroll stats view; it only loads the XAML.
 */
using System.Windows.Controls;

namespace ZensaRix.Payroll
{
    public partial class PayrollStatsView : UserControl
    {
        public PayrollStatsView()
        {
            InitializeComponent();
        }
    }
}
