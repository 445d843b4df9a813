using System.Windows.Controls;

namespace ZensaRix.Work.Hosts
{
    /// <summary>
    /// Interaction logic for FunctionWeekView.xaml
    /// </summary>
    public partial class FunctionWeekView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; behaviour is in the bound view model.
        /// </summary>
        public FunctionWeekView()
        {
            InitializeComponent();
        }
    }
}
