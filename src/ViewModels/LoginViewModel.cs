/*
 * Runs the sign-in page. A typed username and password, or the saved ones after a fingerprint
 * check, go through one sign-in path. That path validates them, calls the auth service and on
 * success switches the app to its tabs. Whether the password is kept afterwards follows the
 * RememberMe box.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelveNex.AdminApp.Services;

namespace MelveNex.AdminApp.ViewModels;

public partial class LoginViewModel : ObservableObject
{
    private readonly AuthService _auth;
    private readonly SettingsService _settings;
    private readonly BiometricService _biometric;

    [ObservableProperty]
    private string _username = "";

    [ObservableProperty]
    private string _password = "";

    [ObservableProperty]
    private bool _rememberMe;

    [ObservableProperty]
    private string _errorMessage = "";

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _showBiometric;

    public LoginViewModel(AuthService auth, SettingsService settings, BiometricService biometric)
    {
        _auth = auth;
        _settings = settings;
        _biometric = biometric;

        // Prefills from saved settings, filling in the password only when RememberMe was left on.
        Username = settings.SavedUsername ?? "";
        RememberMe = settings.RememberMe;
        if (RememberMe)
            Password = settings.SavedPassword ?? "";
        // Started without waiting, since a constructor can't await; the button appears once the
        // check completes.
        _ = CheckBiometricAsync();
    }

    /// <summary>
    /// The fingerprint button needs the setting, a saved password and a sensor.
    /// </summary>
    private async Task CheckBiometricAsync()
    {
        ShowBiometric = _settings.UseBiometric
            && !string.IsNullOrEmpty(_settings.SavedPassword)
            && await _biometric.IsBiometricAvailableAsync();
    }

    [RelayCommand]
    private async Task LoginAsync()
    {
        await SignInAsync(Username, Password);
    }

    [RelayCommand]
    private async Task BiometricLoginAsync()
    {
        // A fingerprint match signs in with the saved credentials, not whatever is typed in the
        // fields.
        if (await _biometric.AuthenticateAsync("Sign in to MelveNex Admin"))
            await SignInAsync(_settings.SavedUsername ?? "", _settings.SavedPassword ?? "");
        else
            ErrorMessage = "Fingerprint not recognized";
    }

    private async Task SignInAsync(string username, string password)
    {
        // Blank input stops here with a message and sends no request.
        if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
        {
            ErrorMessage = "Please enter your username and password";
            return;
        }

        ErrorMessage = "";
        IsLoading = true;
        try
        {
            // SaveAuth keeps the password only when RememberMe is already set.
            _settings.RememberMe = RememberMe;
            var (success, error) = await _auth.LoginAsync(username, password);
            if (!success)
            {
                // The auth service's own error shows when it gives one.
                ErrorMessage = error ?? "Login failed";
                return;
            }

            // After a successful sign-in without RememberMe, any saved credentials are cleared.
            if (!RememberMe)
                _settings.ClearSavedCredentials();
            (Application.Current as App)?.NavigateToMain();
        }
        finally
        {
            IsLoading = false;
        }
    }
}
