/*
 * A WPF user control whose content comes entirely from its XAML markup.
 */
using System.Windows.Controls;

namespace ZensaRix.Work.WorkReports
{
    public partial class WorkReportsView : UserControl
    {
        public WorkReportsView()
        {
            // Loads the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
