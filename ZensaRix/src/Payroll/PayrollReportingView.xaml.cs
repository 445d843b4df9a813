/*
 * Code-behind of the payroll reporting view; it only loads the XAML.
 */
using System.Windows.Controls;

namespace ZensaRix.Payroll
{
    public partial class PayrollReportingView : UserControl
    {
        public PayrollReportingView()
        {
            InitializeComponent();
        }
    }
}
