/*
 * Code-behind for the worker operations view; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZensaRix.People.Employees
{
    public partial class WorkerOpsView : UserControl
    {
        public WorkerOpsView()
        {
            InitializeComponent();
        }
    }
}
