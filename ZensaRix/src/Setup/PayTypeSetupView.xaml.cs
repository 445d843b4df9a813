using System.Windows.Controls;

namespace ZensaRix.Setup
{
    /// <summary>The pay types setup page: a read-only list.</summary>
    public partial class PayTypeSetupView : UserControl
    {
        public PayTypeSetupView()
        {
            InitializeComponent();
        }
    }
}
