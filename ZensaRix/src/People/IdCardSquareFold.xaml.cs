using System.Windows;
using System.Windows.Controls;

namespace ZensaRix.People
{
    /// <summary>
    /// Interaction logic for IdCardSquareFold.xaml
    /// </summary>
    public partial class IdCardSquareFold : UserControl
    {
        /// <summary>
        /// Card layout. IdCardTool.GetPage finds its named elements and fills them.
        /// </summary>
        public IdCardSquareFold()
        {
            InitializeComponent();
        }
    }
}
