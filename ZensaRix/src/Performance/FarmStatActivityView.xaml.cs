/*
 * Code-behind that only initializes the stats view's XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZensaRix.Performance;

public partial class FarmStatsView : UserControl
{
    public FarmStatsView()
    {
        InitializeComponent();
    }
}
