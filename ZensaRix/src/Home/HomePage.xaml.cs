using Yummy.App;
using System.Windows;
using System.Windows.Controls;

namespace ZensaRix.Home
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage : UserControl
    {
        public HomePage()
        {
            // InitializeComponent must run first so the elements defined in XAML exist.
            InitializeComponent();
        }
    }
}
