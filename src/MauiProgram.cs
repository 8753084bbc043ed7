/*
 * Builds the app host and registers its services, view models and pages for injection. The
 * services live as long as the app. Most view models and both pages are created anew each time
 * they are resolved.
 */
using MelveNex.AdminApp.Services;
using MelveNex.AdminApp.ViewModels;
using MelveNex.AdminApp.Views;

namespace MelveNex.AdminApp;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

        builder.Services.AddSingleton<SettingsService>();
        builder.Services.AddSingleton<ApiService>();
        builder.Services.AddSingleton<AuthService>();
        builder.Services.AddSingleton<CacheService>();
        builder.Services.AddSingleton<NotificationService>();
        builder.Services.AddSingleton<UpdateService>();
        builder.Services.AddSingleton<BiometricService>();

        builder.Services.AddTransient<LoginViewModel>();
        builder.Services.AddTransient<DashboardViewModel>();
        builder.Services.AddTransient<UsersViewModel>();
        // One instance, so ChatPage's constructors and its OnAppearing share the chat state.
        builder.Services.AddSingleton<ChatViewModel>();
        builder.Services.AddTransient<SettingsViewModel>();
        builder.Services.AddTransient<ActivityLogViewModel>();

        // App resolves LoginPage and AppShell on every switch between sign-in and the tabs, so
        // each switch gets a fresh page.
        builder.Services.AddTransient<LoginPage>();
        builder.Services.AddTransient<AppShell>();

        return builder.Build();
    }
}
