/*
 * Code-behind for the Single Touch view; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace ZensaRix.Payroll
{
    public partial class SingleTouchView : UserControl
    {
        public SingleTouchView()
        {
            InitializeComponent();
        }
    }
}
