using System.Windows.Controls;

namespace ZensaRix.Setup
{
    /// <summary>The locations setup page: the list, and the form of the selected or new location.</summary>
    public partial class LocationSetupView : UserControl
    {
        public LocationSetupView()
        {
            InitializeComponent();
        }
    }
}
