/*
 * WPF user control code-behind that adds nothing beyond loading its XAML layout.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GalviVan;

namespace ZensaRix.Performance.Pick
{
    ///<summary>
    ///     Interaction logic for ManualEntryView.xaml.
    ///</summary>
    public partial class ManualEntryView : UserControl
    {
        public ManualEntryView()
        {
            // Loads the XAML content; without it the control renders empty.
            InitializeComponent();
        }
    }
}
