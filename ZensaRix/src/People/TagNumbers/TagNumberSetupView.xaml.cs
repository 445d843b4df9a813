using System.Windows.Controls;

namespace ZensaRix.People
{
    public partial class TagNumberSetupView : UserControl
    {
        public TagNumberSetupView()
        {
            // Builds the controls declared in the matching XAML; must run before any of them is
            // used.
            InitializeComponent();
        }
    }
}
