/*
 * WPF user control; its constructor only loads the XAML through InitializeComponent.
 */
using System.Windows.Controls;

namespace ZensaRix.Work.Timesheet
{
    public partial class TimesheetView : UserControl
    {
        public TimesheetView()
        {
            InitializeComponent();
        }
    }
}
