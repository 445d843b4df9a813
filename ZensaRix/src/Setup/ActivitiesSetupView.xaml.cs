using System.Windows.Controls;

namespace ZensaRix.Setup
{
    /// <summary>The activities setup page: the list, and the form of the selected activity.</summary>
    public partial class ActivitiesSetupView : UserControl
    {
        public ActivitiesSetupView()
        {
            InitializeComponent();
        }
    }
}
