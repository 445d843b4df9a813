using System.Windows.Controls;

namespace ZensaRix.Work.PunnetIssue
{
    /// <summary>
    /// Interaction logic for PissuDayView.xaml
    /// </summary>
    public partial class PissuDayView : UserControl
    {
        public PissuDayView()
        {
            // Loads the XAML; named elements are unset until this runs.
            this.InitializeComponent();
        }
    }
}
