/*
 * Code-behind for the agronomy view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ZensaRix.Agronomy
{
    public partial class AgronomyOverView : UserControl
    {
        public AgronomyOverView()
        {
            InitializeComponent();
        }
    }
}
