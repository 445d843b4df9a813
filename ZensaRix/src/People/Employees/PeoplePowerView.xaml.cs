/*
 * Code-behind for the people power view; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZensaRix.People.Employees
{
    public partial class PeoplePowerView : UserControl
    {
        public PeoplePowerView()
        {
            InitializeComponent();
        }
    }
}
