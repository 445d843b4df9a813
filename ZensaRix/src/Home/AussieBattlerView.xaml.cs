using System.Windows;
using System.Windows.Controls;

namespace ZensaRix.Home
{
    /// <summary>
    /// Interaction logic for AussieBattlerView.xaml
    /// </summary>
    public partial class AussieBattlerView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML markup; named elements stay null before it runs.
        /// </summary>
        public AussieBattlerView()
        {
            InitializeComponent();
        }
    }
}
