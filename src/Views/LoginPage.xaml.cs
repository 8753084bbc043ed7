/*
 * Login page whose XAML bindings resolve against the view model passed in.
 */
using MelveNex.AdminApp.ViewModels;

namespace MelveNex.AdminApp.Views;

public partial class LoginPage : ContentPage
{
    public LoginPage(LoginViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
