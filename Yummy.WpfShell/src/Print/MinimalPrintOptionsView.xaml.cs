/*
 * WPF user control code-behind; the constructor builds the view from its XAML markup.
 */
namespace Yummy.WpfShell.Print
{
    public partial class MinimalPrintOptionsView : System.Windows.Controls.UserControl
    {
        public MinimalPrintOptionsView()
        {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
