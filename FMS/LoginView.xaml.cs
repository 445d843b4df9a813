using System.Windows;
using ZensaRix.App;

namespace FMS;

/// <summary>
/// Sign-in window over LoginViewModel; closes with DialogResult true once an organisation is chosen.
/// </summary>
public partial class LoginView : Window
{
    public LoginView()
    {
        InitializeComponent();
        // A remembered password is filled in (a PasswordBox cannot be bound).
        Loaded += (_, _) => password.Password = VM?.Password ?? "";
    }

    private LoginViewModel VM => DataContext as LoginViewModel;

    // The sign-in command takes the password as its parameter.
    private void Password_Changed(object sender, RoutedEventArgs e) => signin.CommandParameter = password.Password;

    private void Continue_Click(object sender, RoutedEventArgs e)
    {
        if (VM?.ChosenOrganisation != null) DialogResult = true;
    }
}
