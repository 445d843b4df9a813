/*
 * WPF user control; its constructor only loads the XAML through InitializeComponent.
 */
using System.Windows.Controls;

namespace ZensaRix.Work
{
    public partial class PieceworkView : UserControl
    {
        public PieceworkView()
        {
            InitializeComponent();
        }
    }
}
