/*
 * Code-behind of the wage cost view; it only loads the XAML.
 */
using System.Windows.Controls;

namespace ZensaRix.Financial
{
    public partial class PayrollCostView : UserControl
    {
        public PayrollCostView()
        {
            InitializeComponent();
        }
    }
}
