/*
 * Dashboard page that binds a container-resolved view model, reloads its data on every appearance
 * and posts one platform ping to the admin server on first appearance.
 */
using MelveNex.AdminApp.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace MelveNex.AdminApp.Views;

public partial class DashboardPage : ContentPage
{
    /// <summary>
    /// Resolved lazily on first appearance and reused afterwards.
    /// </summary>
    private DashboardViewModel? _viewModel;
    private bool _hasPinged;

    public DashboardPage()
	{
		InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        
        // Use DI container to get the ViewModel
        if (_viewModel == null)
        {
            _viewModel = Application.Current!.Handler!.MauiContext!.Services.GetRequiredService<DashboardViewModel>();
            BindingContext = _viewModel;
        }
        
        // Runs on every appearance, so returning to the page refreshes the data.
        _viewModel?.LoadDataCommand.Execute(null);

        // Ping server once per session so website can see mobile device
        if (!_hasPinged)
        {
            // Set before awaiting, so an appearance while the request is pending does not send a
            // second ping.
            _hasPinged = true;
            await PingMobilePlatformAsync();
        }
    }

    private async Task PingMobilePlatformAsync()
    {
        try
        {
            using var http = new System.Net.Http.HttpClient();
            var content = new System.Net.Http.StringContent("{\"platform\":\"mobile\"}", System.Text.Encoding.UTF8, "application/json");
            await http.PostAsync($"{Services.UpdateService.ADMIN_URL}/api/admin/platform-ping", content);
        }
        catch { /* Silent fail — not critical */ }
    }
}
