/*
 * Code-behind that only loads the XAML-defined components of the work report view.
 */
using System.Windows.Controls;

namespace ZensaRix.Work.WorkReports
{
    public partial class WorkReporterView : UserControl
    {
        public WorkReporterView()
        {
            InitializeComponent();
        }
    }
}
