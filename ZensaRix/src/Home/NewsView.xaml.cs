using System.Windows.Controls;

namespace ZensaRix.Home
{
    /// <summary>
    /// Interaction logic for NewsView.xaml
    /// </summary>
    public partial class NewsView : UserControl
    {
        public NewsView()
        {
            // InitializeComponent loads the XAML; it must run before named elements are used.
            InitializeComponent();
        }
    }
}
