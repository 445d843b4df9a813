/*
 * WPF view code-behind that moves keyboard focus as controls load and exposes its data context as
 * a typed view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZensaRix.People;

public partial class ExpressView : UserControl
{
    public ExpressView() { InitializeComponent(); }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        firstBox.Focus();
    }

    /// <summary>
    /// Null when DataContext is unset or holds another type.
    /// </summary>
    public ExpressViewModel? VM { get => DataContext as ExpressViewModel; }

    private void FocusTextBoxOnLoad(object sender, RoutedEventArgs e)
    {
        if (sender is not TextBox textBox)
            return;

        textBox.Focus();
    }
}
