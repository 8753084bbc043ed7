/*
 * Shows the user list, creating its view model on first appearance and reloading users every time
 * the page appears.
 */
namespace MelveNex.AdminApp.Views;

using MelveNex.AdminApp.ViewModels;

public partial class UsersPage : ContentPage
{
    private UsersViewModel? _viewModel;

    public UsersPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            if (_viewModel is null)
            {
                // Taken from the app's service provider because the page is built without
                // arguments, then kept for later appearances.
                _viewModel = Application.Current!.Handler.MauiContext!.Services.GetRequiredService<UsersViewModel>();
                BindingContext = _viewModel;
            }

            _viewModel?.LoadUsersCommand.Execute(null);
        }
        catch (Exception)
        {
            // Never let unhandled exceptions propagate during page navigation.
        }
    }
}
