/*
 * Loads up to 50 activity entries from the API service into a bindable list, copying each into a
 * display record that derives an icon letter, a colour and a relative age from its type and
 * timestamp. LoadLogsAsync, exposed as a generated command, resets the status, awaits the API and
 * then posts the list rebuild to the main thread. An empty result or any exception shows a status
 * message instead of entries.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelveNex.AdminApp.Services;

namespace MelveNex.AdminApp.ViewModels;

public partial class ActivityLogViewModel : ObservableObject
{
    private readonly ApiService _api;

    /// <summary>
    /// The list the view renders; this class changes it only inside main-thread callbacks.
    /// </summary>
    public ObservableCollection<ActivityLogDisplay> Logs { get; } = new();

    [ObservableProperty]
    private bool _isRefreshing;

    [ObservableProperty]
    private string _statusMessage = "";

    [ObservableProperty]
    private bool _showStatus;

    public ActivityLogViewModel(ApiService api)
    {
        _api = api;
    }

    [RelayCommand]
    private async Task LoadLogsAsync()
    {
        // The status is reset first so that a message from an earlier load does not stay visible
        // during a new one.
        IsRefreshing = true;
        ShowStatus = false;
        StatusMessage = "";

        try
        {
            // Try to load logs from API
            try
            {
                var logs = await _api.GetActivityLogsAsync(50);

                // Switch to main thread for UI updates
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // The list is cleared before it is refilled, so each refresh replaces the
                    // entries rather than adding to them.
                    Logs.Clear();
                    if (logs != null && logs.Count > 0)
                    {
                        foreach (var log in logs)
                        {
                            Logs.Add(new ActivityLogDisplay
                            {
                                Type = log.Type,
                                Title = log.Title,
                                Description = log.Description,
                                Actor = log.Actor,
                                Timestamp = log.Timestamp
                            });
                        }
                    }
                    else
                    {
                        ShowStatus = true;
                        StatusMessage = "Activity logging coming soon!";
                    }
                });
            }
            catch (Exception)
            {
                // API endpoint might not exist yet - show friendly message
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    ShowStatus = true;
                    StatusMessage = "Activity logging coming soon!";
                });
            }
        }
        finally
        {
            // This runs as soon as the API call returns or throws, which can be before the queued
            // main-thread update has run.
            IsRefreshing = false;
        }
    }
}

public class ActivityLogDisplay
{
    public string Type { get; set; } = "";
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    public string Actor { get; set; } = "";
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// Any type not listed, including an empty one, falls to the default.
    /// </summary>
    public string TypeIcon => Type switch
    {
        "ban" => "B",
        "unban" => "U",
        "login" => "L",
        "message" => "M",
        "update" => "^",
        _ => "i"
    };

    public Color TypeColor => Type switch
    {
        "ban" => Color.FromArgb("#e74c3c"),
        "unban" => Color.FromArgb("#27ae60"),
        "login" => Color.FromArgb("#3498db"),
        "message" => Color.FromArgb("#9b59b6"),
        "update" => Color.FromArgb("#f39c12"),
        _ => Color.FromArgb("#666666")
    };

    public string TimeAgo
    {
        get
        {
            // Timestamp is treated as UTC. For example, an entry from 90 minutes ago gives 90
            // minutes, which is not under 60, and 1.5 hours, which is under 24, so it shows "1h
            // ago".
            var diff = DateTime.UtcNow - Timestamp;
            if (diff.TotalMinutes < 1) return "just now";
            if (diff.TotalMinutes < 60) return $"{(int)diff.TotalMinutes}m ago";
            if (diff.TotalHours < 24) return $"{(int)diff.TotalHours}h ago";
            if (diff.TotalDays < 7) return $"{(int)diff.TotalDays}d ago";
            // Entries at least seven days old show a month and day instead of a relative age.
            return Timestamp.ToString("MMM d");
        }
    }
}
