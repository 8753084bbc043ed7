/*
 * Each time it appears, the page fetches the settings view model from the app's services, loads
 * settings into it and then binds to it.
 */
using MelveNex.AdminApp.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace MelveNex.AdminApp.Views;

public partial class SettingsPage : ContentPage
{
    private SettingsViewModel? _viewModel;

    public SettingsPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Resolved on every appearance rather than in the constructor.
        _viewModel = Application.Current?.Handler?.MauiContext?.Services.GetRequiredService<SettingsViewModel>()!;
        _viewModel.LoadSettings();
        BindingContext = _viewModel;
    }
}
