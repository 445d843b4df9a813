/*
 * Code-behind for the payroll view; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace ZensaRix.Payroll
{
    public partial class PayrollView : UserControl
    {
        public PayrollView()
        {
            InitializeComponent();
        }
    }
}
