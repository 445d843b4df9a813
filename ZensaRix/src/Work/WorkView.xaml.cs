/*
 * Code-behind that only loads the XAML-defined components of the work view.
 */
using System.Windows.Controls;

namespace ZensaRix.Work
{
    public partial class WorkView : UserControl
    {
        public WorkView()
        {
            InitializeComponent();
        }
    }

}
