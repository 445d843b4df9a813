/*
 * Code-behind for a card layout control; its constructor only loads the XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZensaRix.People
{
    /// <summary>
    /// Interaction logic for WorkerPassportCR80.xaml
    /// </summary>
    public partial class WorkerPassportCR80 : UserControl
    {
        public WorkerPassportCR80()
        {
            InitializeComponent();
        }
    }
}
