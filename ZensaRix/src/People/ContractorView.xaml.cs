/*
 * WPF user control code-behind whose constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ZensaRix.People
{
    public partial class ContractorView : UserControl
    {
        public ContractorView()
        {
            InitializeComponent();
        }
    }
}
