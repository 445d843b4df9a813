using System.Windows.Controls;
using System.Windows;

namespace Yummy.WpfShell.Common;

/// <summary>
/// Interaction logic for LoadingView.xaml
/// </summary>
public partial class LoadingView: UserControl
{
    public LoadingView()
    {
        // Must run before touching named elements, since this call creates them.
        InitializeComponent();
    }
}
