/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;



namespace Dorrafen.Report.Wpf;

public partial class DesignMainView : UserControl
{


    public DesignMainView()
    {
        InitializeComponent();
    }
}
