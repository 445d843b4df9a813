using System.Windows;
using System.Windows.Controls;

namespace Yummy.WpfShell.Common;

/// <summary>
/// Interaction logic for DateRangeView.xaml
/// </summary>
public partial class DateRangeView: UserControl
{
    public DateRangeView()
    {
        // Loads the markup layout; named child elements stay null until this runs.
        InitializeComponent();
    }
}
