namespace Yummy.WpfShell.Common;

/// <summary>
/// Interaction logic for SyncStatusView.xaml
/// </summary>
public partial class SyncStatusView
{
    public SyncStatusView()
    {
        // Creates the markup's named elements and hooks up any handlers it declares.
        InitializeComponent();
    }
}
