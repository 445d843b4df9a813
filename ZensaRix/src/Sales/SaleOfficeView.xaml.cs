/*
 * Code-behind for a user control that only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ZensaRix.Sales;

public partial class SaleOfficeView : UserControl
{
    public SaleOfficeView()
    {
        InitializeComponent();
    }
}
