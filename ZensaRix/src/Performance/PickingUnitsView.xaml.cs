/*
 * Code-behind that only loads the picking units view's XAML.
 */
using System.Windows.Controls;

namespace ZensaRix.Performance
{
    public partial class PickingUnitsView : UserControl
    {
        public PickingUnitsView()
        {
            InitializeComponent();
        }
    }
}
