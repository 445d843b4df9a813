using System.Windows.Controls;

namespace ZensaRix.Performance
{
    /// <summary>A performance page: the day's sessions, the session header, rates, rankings and the session functions.</summary>
    public partial class PerfPageView : UserControl
    {
        public PerfPageView()
        {
            InitializeComponent();
        }
    }
}
