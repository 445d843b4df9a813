namespace Yummy.WpfShell.Common;

/// <summary>
/// Interaction logic for NoInternetView.xaml
/// </summary>
public partial class NoInternetView
{
    public NoInternetView()
    {
        // Without this call the panel shows nothing, because its layout lives in markup.
        InitializeComponent();
    }
}
