using System.Windows;
using System.Windows.Controls;

namespace ZensaRix.Payroll.Stp
{
    /// <summary>
    /// Interaction logic for PayEventView.xaml
    /// </summary>
    public partial class PayEventView : UserControl
    {
        /// <summary>
        /// Only builds the XAML content; no logic is added here.
        /// </summary>
        public PayEventView()
        {
            InitializeComponent();
        }
    }
}
