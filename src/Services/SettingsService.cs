/*
 * Persists login, preference and device data, with most values in Preferences and the saved
 * password in SecureStorage. Every property reads or writes storage directly on each access, and
 * nothing is held in memory. Username and SavedUsername share one key, as do RememberMe and
 * RememberCredentials, so writing through either name changes both. SaveAuth, SaveCredentials,
 * ClearSavedCredentials and ClearAuth group these writes together.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace MelveNex.AdminApp.Services;

public class SettingsService
{
    private const string KEY_TOKEN = "auth_token";
    private const string KEY_USERNAME = "auth_username";
    private const string KEY_PASSWORD = "saved_password";
    private const string KEY_REMEMBER = "remember_me";
    private const string KEY_DARKMODE = "dark_mode";
    private const string KEY_BIOMETRIC = "use_biometric";
    private const string KEY_MACHINEID = "machine_id";

    public string? Token
    {
        get => Preferences.Get(KEY_TOKEN, null);
        // A null value is stored as an empty string, which IsLoggedIn still treats as logged out.
        set => Preferences.Set(KEY_TOKEN, value ?? "");
    }

    public string? Username
    {
        get => Preferences.Get(KEY_USERNAME, null);
        set => Preferences.Set(KEY_USERNAME, value ?? "");
    }

    public string? SavedPassword
    {
        get
        {
            // Blocks the calling thread until the secure store answers, because a property getter
            // can't await.
            var value = SecureStorage.Default.GetAsync(KEY_PASSWORD).GetAwaiter().GetResult();
            // A password found only in Preferences is moved into SecureStorage and then deleted
            // from Preferences, so the next read finds it in the secure store.
            if (value == null && Preferences.ContainsKey(KEY_PASSWORD))
            {
                value = Preferences.Get(KEY_PASSWORD, null);
                if (value != null)
                {
                    SecureStorage.Default.SetAsync(KEY_PASSWORD, value).GetAwaiter().GetResult();
                }
                Preferences.Remove(KEY_PASSWORD);
            }
            return value;
        }
        set
        {
            // Null is written as an empty string, and the Preferences copy is removed on every
            // write.
            SecureStorage.Default.SetAsync(KEY_PASSWORD, value ?? "").GetAwaiter().GetResult();
            Preferences.Remove(KEY_PASSWORD);
        }
    }

    public string? SavedUsername
    {
        get => Preferences.Get(KEY_USERNAME, null);
        set => Preferences.Set(KEY_USERNAME, value ?? "");
    }

    public bool RememberMe
    {
        get => Preferences.Get(KEY_REMEMBER, false);
        set => Preferences.Set(KEY_REMEMBER, value);
    }

    public bool RememberCredentials
    {
        get => Preferences.Get(KEY_REMEMBER, false);
        set => Preferences.Set(KEY_REMEMBER, value);
    }

    public bool IsDarkMode
    {
        // Dark mode is on until it is turned off, while the other flags default to false.
        get => Preferences.Get(KEY_DARKMODE, true);
        set => Preferences.Set(KEY_DARKMODE, value);
    }

    public bool UseBiometric
    {
        get => Preferences.Get(KEY_BIOMETRIC, false);
        set => Preferences.Set(KEY_BIOMETRIC, value);
    }

    public Guid MachineId
    {
        get
        {
            // The id is created on the first read and then stored, so it stays the same across
            // launches. ClearAuth leaves it in place. Guid.Parse throws if the stored text isn't a
            // GUID.
            var stored = Preferences.Get(KEY_MACHINEID, "");
            if (string.IsNullOrEmpty(stored))
            {
                var newId = Guid.NewGuid();
                Preferences.Set(KEY_MACHINEID, newId.ToString());
                return newId;
            }
            return Guid.Parse(stored);
        }
    }

    public bool IsLoggedIn => !string.IsNullOrEmpty(Token);

    public void SaveAuth(string token, string password, string username)
    {
        Token = token;
        Username = username;
        
        // RememberMe must be set before SaveAuth runs. Otherwise the password isn't stored, and
        // any password saved earlier is left as it was.
        if (RememberMe && !string.IsNullOrEmpty(password))
        {
            SavedPassword = password;
        }
    }

    /// <summary>
    /// Also sets the shared remember flag, so RememberMe reads true afterwards as well.
    /// </summary>
    public void SaveCredentials(string username, string password)
    {
        Username = username;
        SavedPassword = password;
        RememberCredentials = true;
    }

    public void ClearSavedCredentials()
    {
        SavedPassword = null;
        RememberCredentials = false;
    }

    /// <summary>
    /// Removes the password from both Preferences and SecureStorage. Dark mode, the biometric
    /// choice and the machine id are kept.
    /// </summary>
    public void ClearAuth()
    {
        Preferences.Remove(KEY_TOKEN);
        Preferences.Remove(KEY_USERNAME);
        Preferences.Remove(KEY_PASSWORD);
        SecureStorage.Default.Remove(KEY_PASSWORD);
        Preferences.Remove(KEY_REMEMBER);
    }
}
