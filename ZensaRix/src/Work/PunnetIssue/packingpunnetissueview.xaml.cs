/*
 * Code-behind for the punnet issue screen; the constructor only loads the view's XAML.
 */
using System.Windows.Controls;

namespace ZensaRix.Work.PunnetIssue
{
    /// <summary>
    /// Interaction logic for PackingPunnetIssueView.xaml
    /// </summary>
    public partial class PackingPunnetIssueView : UserControl
    {
        public PackingPunnetIssueView()
        {
            this.InitializeComponent();
        }
    }
}
