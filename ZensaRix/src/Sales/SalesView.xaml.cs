/*
 * Code-behind that only initializes the sales view's XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ZensaRix.Sales;

public partial class SalesView : UserControl
{
    public SalesView()
    {
        InitializeComponent();
    }
}
