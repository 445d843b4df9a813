using System.Windows.Controls;

namespace ZensaRix.Sales
{
    /// <summary>The customers setup page: the list, and the form of the selected customer.</summary>
    public partial class CustomersView : UserControl
    {
        public CustomersView()
        {
            InitializeComponent();
        }
    }
}
