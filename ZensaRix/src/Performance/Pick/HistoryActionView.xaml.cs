/*
 * Code-behind for a WPF user control that only loads its markup-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZensaRix.Performance.Pick
{
    /// <summary>
    /// Interaction logic for HistoryActionView.xaml
    /// </summary>
    public partial class HistoryActionView : UserControl

    {
        public HistoryActionView()
        {
            // Builds the control's visual tree from its XAML; named elements are null before this
            // call.
            InitializeComponent();
        }
    }
}
