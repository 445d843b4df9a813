using System.Windows;
using System.Windows.Controls;

namespace ZensaRix.People
{
    /// <summary>
    /// Interaction logic for IdCardLandscape2.xaml
    /// </summary>
    public partial class IdCardLandscape2 : UserControl
    {
        /// <summary>
        /// Card layout. IdCardTool.GetPage finds its named elements and fills them.
        /// </summary>
        public IdCardLandscape2()
        {
            InitializeComponent();
        }
    }
}
