/*
 * Asks the admin server whether a newer app version exists and, if the user agrees, opens the
 * download address with the system launcher. The server base address comes from an environment
 * variable, with a built-in default. CheckForUpdateAsync returns null on any failure or when the
 * offered version isn't newer, and it raises OnUpdateAvailable before returning a newer one.
 * CheckAndPromptUpdateAsync chains the check, a confirm dialog and the launch.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace MelveNex.AdminApp.Services;

public class UpdateService
{
    public const string CURRENT_VERSION = "1.0.13";
    public static string ADMIN_URL => Environment.GetEnvironmentVariable("MELVENEX_ADMIN_URL") ?? "https://admin-portal.example";
    /// <summary>
    /// Both addresses are built when the service is constructed, so a later change to the
    /// environment variable doesn't affect this instance. ADMIN_URL itself, however, reads the
    /// variable on every access.
    /// </summary>
    private readonly string VERSION_CHECK_URL = $"{ADMIN_URL}/api/app/update/check";
    private readonly string DOWNLOAD_URL = $"{ADMIN_URL}/api/app/update/download";
    
    private readonly HttpClient _http;
    
    public event Action<AppUpdateInfo>? OnUpdateAvailable;
    
    public UpdateService()
    {
        // With a 30-second timeout, a slow check fails into the catch below and returns null.
        _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
    }
    
    public async Task<AppUpdateInfo?> CheckForUpdateAsync()
    {
        try
        {
            var response = await _http.GetStringAsync($"{VERSION_CHECK_URL}?currentVersion={CURRENT_VERSION}");
            // Case-insensitive matching lets camelCase JSON fields such as latestVersion fill the
            // PascalCase properties.
            var result = JsonSerializer.Deserialize<AppUpdateInfo>(response, new JsonSerializerOptions 
            { 
                PropertyNameCaseInsensitive = true 
            });
            
            // An empty or missing version means there is no update.
            if (result != null && !string.IsNullOrEmpty(result.LatestVersion))
            {
                // Only a newer version is offered: "1.0.14" is, while "1.0.12" or an unreadable
                // version is not.
                if (Version.TryParse(result.LatestVersion, out var latest) && latest > Version.Parse(CURRENT_VERSION))
                {
                    OnUpdateAvailable?.Invoke(result);
                    return result;
                }
            }
            return null;
        }
        catch
        {
            return null;
        }
    }
    
    public async Task DownloadAndInstallUpdateAsync(AppUpdateInfo info)
    {
        try
        {
            // The launch runs on the main thread. Any failure to open the address is swallowed, so
            // the caller gets no sign of it.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Launcher.OpenAsync(new Uri(DOWNLOAD_URL));
            });
        }
        catch { }
    }
    
    public async Task CheckAndPromptUpdateAsync()
    {
        var update = await CheckForUpdateAsync();
        if (update != null)
        {
            // Needs a current application with a main page, or the null-forgiving accesses throw.
            // A null ReleaseNotes leaves an empty section in the message text.
            var shouldUpdate = await App.Current!.MainPage!.DisplayAlert(
                "Update Available", 
                $"Version {update.LatestVersion} is available.\n\n{update.ReleaseNotes}\n\nUpdate now?",
                "Update", "Later");
            
            // DisplayAlert returns true for the accept button, which here is "Update".
            if (shouldUpdate)
            {
                await DownloadAndInstallUpdateAsync(update);
            }
        }
    }
}

public class AppUpdateInfo
{
    /// <summary>
    /// Defaults to an empty string, which CheckForUpdateAsync treats as no update.
    /// </summary>
    public string LatestVersion { get; set; } = "";
    public string? ReleaseNotes { get; set; }
}
