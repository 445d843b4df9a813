/*
 * Code-behind for the period picker; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ZensaRix.CommonViews
{
    public partial class PeriodView : UserControl
    {
        public PeriodView()
        {
            InitializeComponent();
        }
    }
}
