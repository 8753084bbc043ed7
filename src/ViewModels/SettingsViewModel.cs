/*
 * Backs the settings page. LoadSettings copies the current user, machine ID, version and toggles
 * into bindable properties. The generated change hooks write each toggle straight back to
 * SettingsService. The rest are commands for the clipboard, navigation, update checks, links and
 * logout.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelveNex.AdminApp.Services;
using MelveNex.AdminApp.Views;

namespace MelveNex.AdminApp.ViewModels;

public partial class SettingsViewModel : ObservableObject
{
    private const string DISCORD_URL = "https://discord.gg/melvenex";

    private readonly SettingsService _settings;
    private readonly AuthService _auth;
    private readonly UpdateService _updates;

    [ObservableProperty]
    private string _username = "";

    [ObservableProperty]
    private string _machineIdShort = "";

    [ObservableProperty]
    private string _appVersion = "";

    [ObservableProperty]
    private bool _isDarkMode;

    [ObservableProperty]
    private bool _useBiometric;

    public SettingsViewModel(SettingsService settings, AuthService auth, UpdateService updates)
    {
        _settings = settings;
        _auth = auth;
        _updates = updates;
    }

    /// <summary>
    /// Setting the toggles here runs their change hooks whenever a value differs from the current
    /// one, which only writes back the stored value.
    /// </summary>
    public void LoadSettings()
    {
        Username = _auth.Username ?? "";
        // Shows only the first eight characters of the ID's text.
        MachineIdShort = _settings.MachineId.ToString()[..8];
        AppVersion = UpdateService.CURRENT_VERSION;
        IsDarkMode = _settings.IsDarkMode;
        UseBiometric = _settings.UseBiometric;
    }

    partial void OnIsDarkModeChanged(bool value)
    {
        _settings.IsDarkMode = value;
        // Applied at once to the running app, as App does at start-up.
        Application.Current!.UserAppTheme = value ? AppTheme.Dark : AppTheme.Light;
    }

    partial void OnUseBiometricChanged(bool value)
    {
        _settings.UseBiometric = value;
    }

    [RelayCommand]
    private async Task CopyMachineIdAsync()
    {
        await Clipboard.SetTextAsync(_settings.MachineId.ToString());
        // The full ID is copied, although the page shows it shortened.
        await Application.Current!.MainPage!.DisplayAlert("Copied", "Machine ID copied!", "OK");
    }

    [RelayCommand]
    private async Task GoToActivityAsync()
    {
        // A relative route to the page AppShell registers, so the page is pushed onto the current
        // tab.
        await Shell.Current.GoToAsync(nameof(ActivityLogPage));
    }

    [RelayCommand]
    private async Task GoToAnnouncementsAsync()
    {
        await Application.Current!.MainPage!.DisplayAlert("Coming Soon", "Announcements are coming soon.", "OK");
    }

    [RelayCommand]
    private async Task CheckForUpdateAsync()
    {
        await _updates.CheckAndPromptUpdateAsync();
    }

    [RelayCommand]
    private async Task OpenWebsiteAsync()
    {
        // The website is the API's base address.
        await Launcher.OpenAsync(new Uri(ApiService.BaseUrl));
    }

    [RelayCommand]
    private async Task OpenDiscordAsync()
    {
        await Launcher.OpenAsync(new Uri(DISCORD_URL));
    }

    [RelayCommand]
    private async Task LogoutAsync()
    {
        var confirm = await Application.Current!.MainPage!.DisplayAlert(
            "Logout", "Are you sure you want to log out?", "Logout", "Cancel");
        // Nothing happens on Cancel.
        if (confirm)
            _auth.Logout();
    }
}
