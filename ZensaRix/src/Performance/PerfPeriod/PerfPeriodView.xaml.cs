/*
 * Code-behind that only loads the period view's XAML.
 */
using System.Windows.Controls;

namespace ZensaRix.Performance.PerfPeriod
{
    public partial class PerfPeriodView : UserControl
    {
        public PerfPeriodView()
        {
            InitializeComponent();
        }
    }
}
