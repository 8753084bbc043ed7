/*
 * Polls the server every ten seconds for the unread private-message count and the newest staff
 * chat message, and raises events when either shows something new. Each poll compares its results
 * with the values from the previous poll, kept in _lastUnreadCount and _lastChatMessageId, so
 * alerts can appear only from the second poll onward. Polls run on the timer's thread-pool thread,
 * so subscribers that touch the UI must switch to the main thread.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelveNex.AdminApp.Services;

public class NotificationService
{
    private readonly ApiService _api;
    private readonly AuthService _auth;
    private System.Timers.Timer? _pollTimer;
    private int _lastUnreadCount = -1;
    private int _lastChatMessageId = -1;

    public event Action<string, string>? OnNotification;
    public event Action<int>? OnUnreadCountChanged;
    public event Action<int>? OnNewChatMessage;

    public int UnreadMessageCount { get; private set; }
    public int UnreadChatCount { get; private set; }

    public NotificationService(ApiService api, AuthService auth)
    {
        _api = api;
        _auth = auth;
    }

    public void StartPolling()
    {
        // The interval is 10000 ms, or ten seconds. The first check runs at once, below, instead
        // of waiting for the first tick.
        _pollTimer = new System.Timers.Timer(10000);
        _pollTimer.Elapsed += async (s, e) => await CheckForNotificationsAsync();
        _pollTimer.Start();
        _ = CheckForNotificationsAsync();
    }

    public void StopPolling()
    {
        // Stopping keeps the last counts. A later StartPolling compares with those counts instead
        // of starting fresh.
        _pollTimer?.Stop();
        _pollTimer?.Dispose();
    }

    private async Task CheckForNotificationsAsync()
    {
        try
        {
            // Any exception here or further down ends the poll silently. The stored values stay as
            // they were and the next tick tries again. A failed count fetch also skips the chat
            // check for that poll.
            var count = await _api.GetUnreadCountAsync(_auth.MachineId);
            
            // Alerts only after an earlier poll (the counts start at -1), so the first poll never
            // alerts. Example: 3 then 5 gives "2 new", and 0 then 1 gives "1 new". Drops are
            // recorded silently.
            if (count > _lastUnreadCount && _lastUnreadCount >= 0)
            {
                var newCount = count - _lastUnreadCount;
                OnNotification?.Invoke("New Messages", $"You have {newCount} new private message(s)");
            }
            _lastUnreadCount = count;
            UnreadMessageCount = count;
            // This event fires on every successful poll, even when the count hasn't changed.
            OnUnreadCountChanged?.Invoke(count);

            var chat = await _api.GetStaffChatAsync(1);
            if (chat != null)
            {
                // The newest message id (0 for an empty chat) is compared; chat[0] is taken as the
                // newest.
                var latestId = chat.Count > 0 ? chat[0].Id : 0;
                // Example: a previous id of 40 and a latest id of 42 from another sender give one
                // alert, showing only message 42. A poll that finds the chat empty records 0, so
                // the next message with a positive id alerts.
                if (latestId > _lastChatMessageId && _lastChatMessageId >= 0)
                {
                    var latest = chat[0];
                    // The signed-in user's own posts don't trigger an alert, and the name
                    // comparison ignores case.
                    if (!latest.Sender.Equals(_auth.Username, StringComparison.OrdinalIgnoreCase))
                    {
                        OnNotification?.Invoke($"Staff Chat: {latest.Sender}", latest.Message);
                    }
                }
                // The id is recorded whether or not an alert fired, so the same message doesn't
                // alert again on the next poll.
                _lastChatMessageId = latestId;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Fetches the count once, without changing the stored counts or raising any events.
    /// </summary>
    public async Task<int> GetUnreadCountAsync()
    {
        return await _api.GetUnreadCountAsync(_auth.MachineId);
    }
}
