/*
 * A WPF user control with no behaviour beyond building its XAML-declared layout.
 */
using Yummy;
using System.Windows.Controls;
using System.Windows;

namespace ZensaRix.Performance.PerfPage
{
    /// <summary>
    /// PickHeaderView.xaml 的互動邏輯
    /// </summary>
    public partial class PickHeaderView : UserControl
    {
        public PickHeaderView()
        {
            // Builds the XAML-declared elements; without this call the control shows nothing.
            InitializeComponent();
        }
    }
}
