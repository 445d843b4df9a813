/*
 * WPF user control code-behind that loads its XAML-declared layout when the control is
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;
using Dorrafen.Report;

namespace ZensaRix.Performance
{
    /// <summary>
    /// Interaction logic for PerfPackTrayView.xaml
    /// </summary>
    public partial class PerfPackTrayView : UserControl
    {
        public PerfPackTrayView()
        {
            // Named elements from the markup stay null until this call builds them.
            InitializeComponent();
        }
    }
}
