/*
 * WPF user control whose constructor only builds the visual tree its XAML markup defines.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZensaRix.People.Employees
{
    public partial class EmployeeCameraControl : UserControl
    {
        public EmployeeCameraControl()
        {
            InitializeComponent();
        }
    }
}
