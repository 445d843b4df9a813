using System.Windows.Controls;

namespace ZensaRix.Work.Hosts
{
    /// <summary>
    /// Interaction logic for HostedSessionsView.xaml
    /// </summary>
    public partial class HostedSessionsView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; behaviour is in the bound view model.
        /// </summary>
        public HostedSessionsView()
        {
            InitializeComponent();
        }
    }
}
