/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ZensaRix.People;

public partial class EmployeeIdCardCR80 : UserControl
{
    public EmployeeIdCardCR80() { InitializeComponent(); }
}
