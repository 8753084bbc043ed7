/*
 * Code-behind that fetches its view model from the app's service container on first appearance,
 * binds it, and reloads logs whenever the page appears.
 */
namespace MelveNex.AdminApp.Views;

using MelveNex.AdminApp.ViewModels;

public partial class ActivityLogPage : ContentPage
{
    private ActivityLogViewModel? _viewModel;

    public ActivityLogPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            // Resolved once and cached, so later appearances reuse the same view model and
            // binding.
            if (_viewModel is null)
            {
                _viewModel = Application.Current!.Handler.MauiContext!.Services.GetRequiredService<ActivityLogViewModel>();
                BindingContext = _viewModel;
            }

            // Runs on every appearance, so returning to the page refreshes the logs.
            _viewModel?.LoadLogsCommand.Execute(null);
        }
        catch (Exception)
        {
            // CRITICAL: Never let unhandled exceptions propagate during page navigation.
        }
    }
}
