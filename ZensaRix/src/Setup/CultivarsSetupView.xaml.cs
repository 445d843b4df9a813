using System.Windows.Controls;

namespace ZensaRix.Setup
{
    /// <summary>The cultivars setup page: the list, and the form of the selected cultivar.</summary>
    public partial class CultivarsSetupView : UserControl
    {
        public CultivarsSetupView()
        {
            InitializeComponent();
        }
    }
}
