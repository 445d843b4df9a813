/*
 * WPF user control; its constructor only loads the XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ZensaRix.Shed;

public partial class ShedSalesView : UserControl
{
    public ShedSalesView()
    {
        InitializeComponent();
    }
}
