/*
 * Code-behind that only initializes the summary sheet view's XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Reactive.Linq;

namespace ZensaRix.Sales;

public partial class SummarySheetView : UserControl
{
    public SummarySheetView()
    {
        InitializeComponent();
    }
}
