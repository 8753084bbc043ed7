/*
 * Wraps login and logout around ApiService and SettingsService. A successful login stores the
 * token and username, and Logout clears them and returns to the login page. IsLoggedIn, Username
 * and MachineId read through to SettingsService on every access, so they always show what is
 * currently stored. GetService resolves a registered service from the container and throws when
 * none is registered.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace MelveNex.AdminApp.Services;

public class AuthService
{
    private readonly ApiService _api;
    private readonly SettingsService _settings;
    private readonly IServiceProvider _serviceProvider;

    public AuthService(ApiService api, SettingsService settings, IServiceProvider serviceProvider)
    {
        _api = api;
        _settings = settings;
        _serviceProvider = serviceProvider;
    }

    public bool IsLoggedIn => _settings.IsLoggedIn;
    public string? Username => _settings.Username;
    public Guid MachineId => _settings.MachineId;

    public T GetService<T>() where T : class => _serviceProvider.GetRequiredService<T>();

    /// <summary>
    /// Returns (true, "") on success. On failure the error is the server's message, "Login failed"
    /// when the server gave none, or the text of a caught exception.
    /// </summary>
    public async Task<(bool success, string? error)> LoginAsync(string username, string password)
    {
        try
        {
            (bool success, string? token, string? error, string? username) result = await _api.LoginAsync(username, password);
            // A success without a token counts as a failure, so IsLoggedIn can't become true with
            // an empty token.
            if (result.success && !string.IsNullOrEmpty(result.token))
            {
                var savedUsername = result.username ?? username;
                // SaveAuth keeps the password only if RememberMe was already set before this call.
                _settings.SaveAuth(result.token, password, savedUsername);
                return (true, "");
            }
            return (false, result.error ?? "Login failed");
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    public void Logout()
    {
        // Settings are cleared first, so the stored token is gone even if the current application
        // isn't App and no navigation happens.
        _settings.ClearAuth();
        if (Application.Current is App app)
        {
            app.NavigateToLogin();
        }
    }
}
