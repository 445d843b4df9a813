using System.Windows.Controls;

namespace ZensaRix.Payroll
{
    public partial class PayrollOverView : UserControl
    {
        public PayrollOverView()
        {
            InitializeComponent();
            // The chosen pending pays are the ones paid; none chosen pays all.
            pendingGrid.SelectionChanged += (s, e) => ((System.Windows.Input.ICommand)(DataContext as PayrollOverViewModel)?.EppsSelectedCommand)?.Execute(pendingGrid.SelectedItems);
        }
    }
}
