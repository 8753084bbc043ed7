/*
 * Drives the dashboard. One load checks the server, builds user statistics and a seven-day join
 * chart, counts online staff, and fetches the newest announcement and any app update. User data
 * comes from the API when the device is connected and otherwise from the cache, so numbers still
 * show offline. The update found by the last load is kept for the install command, and posting an
 * announcement ends by running the load again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelveNex.AdminApp.Services;

namespace MelveNex.AdminApp.ViewModels;

public partial class DashboardViewModel : ObservableObject
{
    /// <summary>
    /// Height of the tallest bar in the join chart; the other bars scale against it.
    /// </summary>
    private const double ChartHeight = 100;

    private readonly ApiService _api;
    private readonly AuthService _auth;
    private readonly CacheService _cache;
    private readonly UpdateService _updates;
    /// <summary>
    /// Set by each LoadDataAsync; null when the last check found no update.
    /// </summary>
    private AppUpdateInfo? _update;

    [ObservableProperty]
    private string _welcomeMessage = "";

    [ObservableProperty]
    private string _appVersion = "";

    [ObservableProperty]
    private bool _isRefreshing;

    [ObservableProperty]
    private bool _updateAvailable;

    [ObservableProperty]
    private string _updateVersion = "";

    [ObservableProperty]
    private bool _hasAnnouncement;

    [ObservableProperty]
    private string _latestAnnouncementTitle = "";

    [ObservableProperty]
    private string _latestAnnouncementMessage = "";

    [ObservableProperty]
    private string _serverStatus = "Checking...";

    [ObservableProperty]
    private Color _serverStatusColor = Colors.Gray;

    [ObservableProperty]
    private int _totalUsers;

    [ObservableProperty]
    private int _newUsersToday;

    [ObservableProperty]
    private int _bannedUsers;

    [ObservableProperty]
    private int _onlineStaff;

    [ObservableProperty]
    private double _day1Height;

    [ObservableProperty]
    private double _day2Height;

    [ObservableProperty]
    private double _day3Height;

    [ObservableProperty]
    private double _day4Height;

    [ObservableProperty]
    private double _day5Height;

    [ObservableProperty]
    private double _day6Height;

    [ObservableProperty]
    private double _day7Height;

    public DashboardViewModel(ApiService api, AuthService auth, CacheService cache, UpdateService updates)
    {
        _api = api;
        _auth = auth;
        _cache = cache;
        _updates = updates;
        WelcomeMessage = $"Welcome, {auth.Username}";
        AppVersion = $"v{UpdateService.CURRENT_VERSION}";
    }

    [RelayCommand]
    private async Task LoadDataAsync()
    {
        IsRefreshing = true;
        try
        {
            var online = await _api.CheckOnlineAsync();
            ServerStatus = online ? "Online" : "Offline";
            // The color is looked up in the app's resources under the same key as the status text,
            // and must be stored there as a Color.
            ServerStatusColor = (Color)Application.Current!.Resources[online ? "Online" : "Offline"];

            // Offline, or when the load fails, the stats come from the cached users.
            List<UserDto>? users = null;
            if (await _cache.CheckConnectivityAsync())
            {
                // Fetches the first page of up to 500 users. The statistics use only these, while
                // TotalUsers takes the server's full count.
                var response = await _api.GetUsersAsync(1, 500);
                if (response != null)
                {
                    users = response.Items;
                    _cache.CacheUsers(users);
                    TotalUsers = response.TotalCount;
                }
            }
            if (users == null)
            {
                // With no cache either, the stats are built from an empty list and show zero.
                users = _cache.GetCachedUsers() ?? [];
                TotalUsers = users.Count;
            }
            ShowUserStats(users);

            var staff = await _api.GetStaffMembersAsync(_auth.MachineId);
            // A failed staff fetch shows zero online.
            OnlineStaff = staff?.Count(s => s.IsOnline) ?? 0;

            var announcement = (await _api.GetAnnouncementsAsync(1))?.FirstOrDefault();
            HasAnnouncement = announcement != null;
            LatestAnnouncementTitle = announcement?.Title ?? "";
            LatestAnnouncementMessage = announcement?.Message ?? "";

            _update = await _updates.CheckForUpdateAsync();
            UpdateAvailable = _update != null;
            UpdateVersion = _update != null ? $"Version {_update.LatestVersion}" : "";
        }
        finally
        {
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// Days are UTC; the chart runs Monday to Sunday of the current week, its tallest bar full
    /// height.
    /// </summary>
    private void ShowUserStats(List<UserDto> users)
    {
        var today = DateTime.UtcNow.Date;
        NewUsersToday = users.Count(u => u.CreatedAt.Date == today);
        BannedUsers = users.Count(u => u.IsBanned);

        // Steps back to Monday: DayOfWeek counts Sunday as 0, so Sunday gives (0+6)%7 = 6 days
        // back and Wednesday gives (3+6)%7 = 2.
        var monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
        var joins = Enumerable.Range(0, 7)
            .Select(day => users.Count(u => u.CreatedAt.Date == monday.AddDays(day)))
            .ToArray();
        // Example: joins of 2, 5 and 0 give a scale of 100/5 = 20 and heights of 40, 100 and 0.
        // Math.Max keeps a week with no joins from dividing by zero, leaving every bar at 0.
        var scale = ChartHeight / Math.Max(1, joins.Max());
        Day1Height = joins[0] * scale;
        Day2Height = joins[1] * scale;
        Day3Height = joins[2] * scale;
        Day4Height = joins[3] * scale;
        Day5Height = joins[4] * scale;
        Day6Height = joins[5] * scale;
        Day7Height = joins[6] * scale;
    }

    [RelayCommand]
    private async Task InstallUpdateAsync()
    {
        // Does nothing until a load has found an update.
        if (_update != null)
            await _updates.DownloadAndInstallUpdateAsync(_update);
    }

    [RelayCommand]
    private async Task PostAnnouncementAsync()
    {
        var page = Application.Current!.MainPage!;
        var title = await page.DisplayPromptAsync("Post Announcement", "Title:", "Next", "Cancel");
        // Cancelling or leaving either prompt blank ends without posting.
        if (string.IsNullOrWhiteSpace(title)) return;

        var message = await page.DisplayPromptAsync("Post Announcement", "Message:", "Post", "Cancel");
        if (string.IsNullOrWhiteSpace(message)) return;

        // The author falls back to Admin when no username is known.
        var posted = await _api.PostAnnouncementAsync(title, message, _auth.Username ?? "Admin");
        await page.DisplayAlert(posted ? "Success" : "Error",
            posted ? "Announcement posted!" : "Failed to post announcement", "OK");
        // Reloads so the new announcement shows on the dashboard.
        await LoadDataAsync();
    }

    [RelayCommand]
    private async Task GoToUsersAsync()
    {
        // The // prefix makes this an absolute Shell route, switching to the users tab rather than
        // pushing a page.
        await Shell.Current.GoToAsync("//users");
    }

    [RelayCommand]
    private async Task GoToChatAsync()
    {
        await Shell.Current.GoToAsync("//chat");
    }
}
