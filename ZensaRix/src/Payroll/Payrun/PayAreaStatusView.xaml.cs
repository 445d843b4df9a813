/*
 * Code-behind that only loads the XAML, plus a view model whose ReadyToPay flag can be set only
 * from inside it.
 */
using System.Windows.Controls;
using Yummy.Payroll;

namespace ZensaRix.Payroll.Payrun
{
    public partial class PayAreaStatusView : UserControl
    {

        public PayAreaStatusView()
        {
            InitializeComponent();
        }
    }

    public class PayAreaStatusVM : Yummy.Types.BindableBase
    {
        public bool ReadyToPay { get; private set; }

        public PayAreaStatusVM()
        {
        }

    }
}
