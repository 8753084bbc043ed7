using MelveNex.AdminApp.Services;
using MelveNex.AdminApp.Views;

namespace MelveNex.AdminApp;

public partial class App : Application
{
    private readonly IServiceProvider _services;
    private readonly SettingsService _settings;
    private readonly NotificationService _notifications;

    public App(IServiceProvider services, SettingsService settings, NotificationService notifications)
    {
        InitializeComponent();
        _services = services;
        _settings = settings;
        _notifications = notifications;
        UserAppTheme = settings.IsDarkMode ? AppTheme.Dark : AppTheme.Light;
        // Polling raises alerts on a timer thread; they are shown on the main thread.
        _notifications.OnNotification += (title, message) =>
            MainThread.BeginInvokeOnMainThread(() => Windows[0].Page?.DisplayAlert(title, message, "OK"));
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        // With fingerprint unlock on, a saved sign-in still opens at the LoginPage and its
        // fingerprint button.
        if (_settings.IsLoggedIn && !_settings.UseBiometric)
            return new Window(CreateShell());
        return new Window(_services.GetRequiredService<LoginPage>());
    }

    /// <summary>
    /// Shows the tabs after a sign-in.
    /// </summary>
    public void NavigateToMain() => Windows[0].Page = CreateShell();

    public void NavigateToLogin()
    {
        _notifications.StopPolling();
        Windows[0].Page = _services.GetRequiredService<LoginPage>();
    }

    private AppShell CreateShell()
    {
        _notifications.StartPolling();
        return _services.GetRequiredService<AppShell>();
    }
}
