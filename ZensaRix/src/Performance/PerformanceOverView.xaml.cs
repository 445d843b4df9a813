using System.Windows.Controls;

namespace ZensaRix.Performance
{
    /// <summary>The Performance screen: the work date and one tab per performance page.</summary>
    public partial class PerformanceOverView : UserControl
    {
        public PerformanceOverView()
        {
            InitializeComponent();
        }
    }
}
