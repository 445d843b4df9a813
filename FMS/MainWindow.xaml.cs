using System.Windows;

namespace FMS;

/// <summary>
/// The shell window over MainViewModel (screens, sync panel, updater); its bounds are bound to the view model.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
