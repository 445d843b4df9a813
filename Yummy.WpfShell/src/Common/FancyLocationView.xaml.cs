namespace Yummy.WpfShell.Common;
/// <summary>
/// Interaction logic for FancyLocationView.xaml
/// </summary>
public partial class FancyLocationView
{
    public FancyLocationView()
    {
        // Builds the layout from markup; any code added here must follow it.
        InitializeComponent();
    }
}
