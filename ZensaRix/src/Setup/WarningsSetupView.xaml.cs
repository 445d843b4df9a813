using System.Windows.Controls;

namespace ZensaRix.Setup
{
    /// <summary>The warning types setup page: the list, and the form of the selected type.</summary>
    public partial class WarningsSetupView : UserControl
    {
        public WarningsSetupView()
        {
            InitializeComponent();
        }
    }
}
