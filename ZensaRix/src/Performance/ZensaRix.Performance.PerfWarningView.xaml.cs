/*
 * WPF user control whose content is defined entirely in its XAML.
 */
using System.Windows.Controls;

namespace ZensaRix.Performance
{

    /// <summary>
    /// 警告概览界面
    /// </summary>
    public partial class PerfWarningView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads that XAML; without it the control shows nothing.
        /// </summary>
        public PerfWarningView() => InitializeComponent();
    }
}
