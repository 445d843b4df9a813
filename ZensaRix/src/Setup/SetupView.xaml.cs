using System.Windows.Controls;

namespace ZensaRix.Setup
{
    /// <summary>The Setup screen: one tab per setup page.</summary>
    public partial class SetupView : UserControl
    {
        public SetupView()
        {
            InitializeComponent();
        }
    }
}
