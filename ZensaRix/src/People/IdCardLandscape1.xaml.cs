using System.Windows;
using System.Windows.Controls;

namespace ZensaRix.People
{
    /// <summary>
    /// Interaction logic for IdCardLandscape1.xaml
    /// </summary>
    public partial class IdCardLandscape1 : UserControl
    {
        /// <summary>
        /// Card layout. IdCardTool.GetPage finds its named elements and fills them.
        /// </summary>
        public IdCardLandscape1()
        {
            InitializeComponent();
        }
    }
}
