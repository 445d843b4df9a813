using System.Windows.Controls;

namespace ZensaRix.People
{
    /// <summary>
    /// Interaction logic for PeopleView.xaml
    /// </summary>
    public partial class PeopleView : UserControl
    {
        public PeopleView()
        {
            // Code-behind only loads the XAML markup defined for this view.
            InitializeComponent();
        }
    }
}
